<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.SingleAnswerWithDetailsAssessmentQuestionControl" %>
<li>
    <asp:PlaceHolder ID="phEditMode" runat="server">
        <asp:Literal ID="ltrEditModeQuestionBefore" runat="server" />
        <asp:DropDownList ID="ddlEditModeAnswers" runat="server" />
        <asp:Literal ID="ltrEditModeQuestionAfter" runat="server" />
        <asp:Panel ID="pnlEditModeDetails" runat="server">
            Details:
            <asp:CustomValidator ID="cvEditModeDetails" runat="server" OnServerValidate="ValidateAssessmentAnswer" CssClass="error" Text="Please give the details of your answer." />
            <br />
            <asp:TextBox ID="tbEditModeDetails" runat="server" TextMode="MultiLine" Rows="4" Columns="80" />
        </asp:Panel>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phViewMode" runat="server">
        <asp:Literal ID="ltrViewModeQuestionBefore" runat="server" />
        <strong><asp:Literal ID="ltrViewModeAnswers" runat="server" /></strong>
        <asp:Literal ID="ltrViewModeQuestionAfter" runat="server" />
        <asp:Panel ID="pnlViewModeDetails" runat="server">
            Details: <asp:Literal ID="ltrViewModeDetails" runat="server" />
        </asp:Panel>
    </asp:PlaceHolder>
</li>
