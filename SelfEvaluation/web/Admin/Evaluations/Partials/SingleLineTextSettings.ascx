<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.SingleLineTextSettings" %>
<div class="object-settings">
    <h3>Single line text</h3>
    <p><label for="label-text">Label</label><br /><textarea id="label-text" rows="3" cols="50"><%= HttpUtility.HtmlEncode(ViewModel.Properties.LabelText) %></textarea></p>
    <p>Label formatting: <%= LabelFormattingControlsMarkup() %></p>
    <p><%= RequiredControlMarkup() %> <%= ShowWhenEmptyControlMarkup() %></p>
    <p><label for="label-width">Label width (px)</label> <input id="label-width" type="text" size="5" value="<%= ViewModel.Properties.LabelWidth %>" /></p>
    <p><label for="field-width">Field width (px)</label> <input id="field-width" type="text" size="5" value="<%= ViewModel.Field.Properties.Width %>" />
        <label for="field-placeholder">Placeholder</label> <input id="field-placeholder" type="text" value="<%= HttpUtility.HtmlEncode(ViewModel.Field.Properties.PlaceHolder) %>" /></p>
    <p><label for="left-margin">Left margin (px)</label> <input id="left-margin" type="text" size="5" value="<%= ViewModel.Properties.LeftMargin %>" />
        <label for="bottom-margin">Bottom margin (px)</label> <input id="bottom-margin" type="text" size="5" value="<%= ViewModel.Properties.BottomMargin %>" /></p>
</div>
