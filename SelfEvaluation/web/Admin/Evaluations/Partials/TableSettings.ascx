<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.TableSettings" %>
<div class="object-settings">
    <h3>Table</h3>
    <p><label for="label-text">Label</label><br /><textarea id="label-text" rows="3" cols="50"><%= HttpUtility.HtmlEncode(ViewModel.Properties.LabelText) %></textarea></p>
    <p>Label formatting: <%= LabelFormattingControlsMarkup() %></p>
    <div>Columns<div id="columns"><%= ColumnControls() %></div></div>
    <p><label for="table-rows">Rows</label> <input id="table-rows" type="text" size="5" value="<%= ViewModel.Properties.Rows %>" /></p>
    <p><%= RequiredControlMarkup() %> <%= ShowWhenEmptyControlMarkup() %></p>
    <p><label for="bottom-margin">Bottom margin (px)</label> <input id="bottom-margin" type="text" size="5" value="<%= ViewModel.Properties.BottomMargin %>" /></p>
</div>
