<%@ Application Language="C#" Inherits="SelfEvaluation.Global" %>
