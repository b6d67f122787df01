<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.FreeTextAssessmentQuestionControl" %>
<li>
    <asp:Panel ID="pnlEditMode" runat="server">
        <asp:Literal ID="ltrEditModeQuestion" runat="server" /><br />
        <asp:TextBox ID="tbEditModeAnswer" runat="server" TextMode="MultiLine" Rows="4" Columns="80" />
    </asp:Panel>
    <asp:Panel ID="pnlViewMode" runat="server">
        <asp:Literal ID="ltrViewModeQuestion" runat="server" /><br />
        <asp:Literal ID="ltrViewModeAnswer" runat="server" />
    </asp:Panel>
</li>
