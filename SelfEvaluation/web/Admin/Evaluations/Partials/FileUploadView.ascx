<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.FileUploadView" %>
<%@ Import Namespace="SelfEvaluation.Helpers" %>
<div class="form-object file-upload-object" style="<%= ObjectBoxStyles() %>">
    <div class="<%= FormObjectHelper.LabelCssClass(ViewModel.Properties.LabelFormatting) %>" style="<%= LabelStyles() %>"><%= ViewModel.Properties.LabelText %><%= RequiredIndicatorMarkup() %></div>
    <div class="field"><asp:PlaceHolder ID="phField" runat="server" /></div>
</div>
