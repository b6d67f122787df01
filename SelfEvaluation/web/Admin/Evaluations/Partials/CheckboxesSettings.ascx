<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.CheckboxesSettings" %>
<div class="object-settings">
    <h3>Checkboxes</h3>
    <p><label for="label-text">Label</label><br /><textarea id="label-text" rows="3" cols="50"><%= HttpUtility.HtmlEncode(ViewModel.Properties.LabelText) %></textarea></p>
    <p>Label formatting: <%= LabelFormattingControlsMarkup() %></p>
    <div>Choices<div id="choices"><%= ChoiceControlsMarkup() %></div></div>
    <p><label for="layout-columns">Layout</label> <select id="layout-columns"><%= LayoutControlMarkup() %></select></p>
    <p><%= RequiredControlMarkup() %> <%= ShowWhenEmptyControlMarkup() %></p>
    <p><label for="left-margin">Left margin (px)</label> <input id="left-margin" type="text" size="5" value="<%= ViewModel.Properties.LeftMargin %>" />
        <label for="bottom-margin">Bottom margin (px)</label> <input id="bottom-margin" type="text" size="5" value="<%= ViewModel.Properties.BottomMargin %>" /></p>
</div>
