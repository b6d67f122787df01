<%@ Page Language="C#" Inherits="SelfEvaluation.Services.SearchCAPS" %>
