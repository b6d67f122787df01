<%@ WebHandler Language="C#" Class="SelfEvaluation.AssessmentAttachmentDownload" %>
