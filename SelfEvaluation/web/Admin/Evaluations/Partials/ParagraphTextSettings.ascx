<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.ParagraphTextSettings" %>
<div class="object-settings">
    <h3>Paragraph text</h3>
    <p><label for="label-text">Label</label><br /><textarea id="label-text" rows="3" cols="50"><%= HttpUtility.HtmlEncode(ViewModel.Properties.LabelText) %></textarea></p>
    <p>Label formatting: <%= LabelFormattingControlsMarkup() %></p>
    <p><%= RequiredControlMarkup() %> <%= ShowWhenEmptyControlMarkup() %></p>
    <p><label for="label-width">Label width (px)</label> <input id="label-width" type="text" size="5" value="<%= ViewModel.Properties.LabelWidth %>" /></p>
    <p><label for="field-width">Field width (px)</label> <input id="field-width" type="text" size="5" value="<%= ViewModel.Field.Properties.Width %>" />
        <label for="field-height">Field height (px)</label> <input id="field-height" type="text" size="5" value="<%= ViewModel.Field.Properties.Height %>" /></p>
    <p><label for="left-margin">Left margin (px)</label> <input id="left-margin" type="text" size="5" value="<%= ViewModel.Properties.LeftMargin %>" />
        <label for="bottom-margin">Bottom margin (px)</label> <input id="bottom-margin" type="text" size="5" value="<%= ViewModel.Properties.BottomMargin %>" /></p>
</div>
