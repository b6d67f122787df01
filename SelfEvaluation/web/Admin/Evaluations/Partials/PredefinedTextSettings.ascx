<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.PredefinedTextSettings" %>
<div class="object-settings">
    <h3>Predefined text</h3>
    <p><label for="body-text">Text (HTML)</label><br /><textarea id="body-text" rows="8" cols="60"><%= HttpUtility.HtmlEncode(ViewModel.Properties.BodyText) %></textarea></p>
    <p><label for="bottom-margin">Bottom margin (px)</label> <input id="bottom-margin" type="text" size="5" value="<%= ViewModel.Properties.BottomMargin %>" /></p>
</div>
