<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.TableView" %>
<%@ Import Namespace="SelfEvaluation.Helpers" %>
<div class="form-object table-object" style="<%= ObjectBoxStyles() %>">
    <div class="<%= FormObjectHelper.LabelCssClass(ViewModel.Properties.LabelFormatting) %>"><%= ViewModel.Properties.LabelText %><%= RequiredIndicatorMarkup() %></div>
    <table class="table-object-table">
        <thead><asp:Literal ID="ltrTableHead" runat="server" /></thead>
        <tbody><asp:PlaceHolder ID="phFields" runat="server" /></tbody>
    </table>
</div>
