<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.SeparatorSettings" %>
<div class="object-settings">
    <h3>Separator</h3>
    <p><label for="bottom-margin">Bottom margin (px)</label> <input id="bottom-margin" type="text" size="5" value="<%= ViewModel.Properties.BottomMargin %>" /></p>
</div>
