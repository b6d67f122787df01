<%@ WebHandler Language="C#" Class="SelfEvaluation.CvFileDownload" %>
