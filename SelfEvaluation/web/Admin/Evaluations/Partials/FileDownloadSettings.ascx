<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.FileDownloadSettings" %>
<div class="object-settings">
    <h3>File download</h3>
    <p><label for="label-text">Label</label><br /><textarea id="label-text" rows="3" cols="50"><%= HttpUtility.HtmlEncode(ViewModel.Properties.LabelText) %></textarea></p>
    <p><label for="form-file">Form file</label> <select id="form-file"><%= FilePickerMarkup() %></select></p>
    <p><label for="left-margin">Left margin (px)</label> <input id="left-margin" type="text" size="5" value="<%= ViewModel.Properties.LeftMargin %>" />
        <label for="bottom-margin">Bottom margin (px)</label> <input id="bottom-margin" type="text" size="5" value="<%= ViewModel.Properties.BottomMargin %>" /></p>
</div>
