<%@ Page Language="C#" Inherits="SelfEvaluation.Services.getCAPSApplicant" %>
