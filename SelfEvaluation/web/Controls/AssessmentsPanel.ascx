<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.AssessmentsPanel" %>
<asp:Panel ID="pnlYourAssessment" runat="server" CssClass="assessments">
    <h2>Your assessment</h2>
    <asp:PlaceHolder ID="phYourAssessment" runat="server" />
</asp:Panel>
<asp:Panel ID="pnlAssessmentsFromOthers" runat="server" CssClass="assessments">
    <h2>Assessments from others</h2>
    <asp:PlaceHolder ID="phAssessmentsFromOthers" runat="server" />
</asp:Panel>
<asp:Panel ID="pnlAllAssessments" runat="server" CssClass="assessments">
    <h2>Assessments</h2>
    <asp:PlaceHolder ID="phAllAssessments" runat="server" />
</asp:Panel>
