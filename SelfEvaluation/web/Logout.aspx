<%@ Page Language="C#" Inherits="SelfEvaluation.Logout" %>
