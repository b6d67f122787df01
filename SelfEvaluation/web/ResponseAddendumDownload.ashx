<%@ WebHandler Language="C#" Class="SelfEvaluation.ResponseAddendumDownload" %>
