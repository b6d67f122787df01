<%@ WebHandler Language="C#" Class="SelfEvaluation.FormFileDownload" %>
