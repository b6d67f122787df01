<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.EmailAddressView" %>
<%@ Import Namespace="SelfEvaluation.Helpers" %>
<div class="form-object email-address-object" style="<%= ObjectBoxStyles() %>">
    <div class="<%= FormObjectHelper.LabelCssClass(ViewModel.Properties.LabelFormatting) %>" style="<%= LabelStyles() %>"><%= ViewModel.Properties.LabelText %><%= RequiredIndicatorMarkup() %></div>
    <div class="field"><asp:PlaceHolder ID="phField" runat="server" /></div>
</div>
