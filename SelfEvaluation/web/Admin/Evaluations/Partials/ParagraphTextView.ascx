<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.ParagraphTextView" %>
<%@ Import Namespace="SelfEvaluation.Helpers" %>
<div class="form-object paragraph-text-object" style="<%= ObjectBoxStyles() %>">
    <div class="<%= FormObjectHelper.LabelCssClass(ViewModel.Properties.LabelFormatting) %>" style="<%= LabelStyles() %>"><%= ViewModel.Properties.LabelText %><%= RequiredIndicatorMarkup() %></div>
    <div class="field"><asp:PlaceHolder ID="phField" runat="server" /></div>
    <asp:PlaceHolder ID="phScripts" runat="server">
        <script type="text/javascript">document.getElementById('<asp:Literal ID="ltrTextAreaId" runat="server" />').className += ' paragraph-text';</script>
    </asp:PlaceHolder>
</div>
