<%@ Page Language="C#" Inherits="SelfEvaluation.Default" %>
