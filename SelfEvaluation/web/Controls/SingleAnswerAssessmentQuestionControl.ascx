<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.SingleAnswerAssessmentQuestionControl" %>
<li>
    <asp:PlaceHolder ID="phEditMode" runat="server">
        <asp:Literal ID="ltrEditModeQuestionBefore" runat="server" />
        <asp:DropDownList ID="ddlEditModeAnswers" runat="server" />
        <asp:Literal ID="ltrEditModeQuestionAfter" runat="server" />
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phViewMode" runat="server">
        <asp:Literal ID="ltrViewModeQuestionBefore" runat="server" />
        <strong><asp:Literal ID="ltrViewModeAnswers" runat="server" /></strong>
        <asp:Literal ID="ltrViewModeQuestionAfter" runat="server" />
    </asp:PlaceHolder>
</li>
