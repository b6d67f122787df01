<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.FileDownloadView" %>
<div class="form-object file-download-object" style="<%= ObjectBoxStyles() %>">
    <a href="<%= FormFileUrl() %>" target="_blank"><%= ViewModel.Properties.LabelText %></a>
</div>
