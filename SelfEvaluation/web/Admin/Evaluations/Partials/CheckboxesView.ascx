<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.CheckboxesView" %>
<%@ Import Namespace="SelfEvaluation.Helpers" %>
<div class="form-object checkboxes-object" style="<%= ObjectBoxStyles() %>">
    <div class="<%= FormObjectHelper.LabelCssClass(ViewModel.Properties.LabelFormatting) %>"><%= ViewModel.Properties.LabelText %><%= RequiredIndicatorMarkup() %></div>
    <asp:PlaceHolder ID="phField" runat="server" />
</div>
