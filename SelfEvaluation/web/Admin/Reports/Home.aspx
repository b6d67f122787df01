<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.Home" Title="Reports" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Reports</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Home.aspx" Text="Return to administration" /></p>
    <ul class="admin-links">
        <asp:PlaceHolder ID="phEvaluationCount" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlEvaluationCount" runat="server" NavigateUrl="~/Admin/Reports/UserCount.aspx" Text="User count" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phWorkflowProgress" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlWorkflowProgress" runat="server" NavigateUrl="~/Admin/Reports/WorkflowProgress.aspx" Text="Workflow progress" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phFacultyStatus" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlFacultyStatus" runat="server" NavigateUrl="~/Admin/Reports/FacultyStatus.aspx" Text="Faculty status" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phCustomReport" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlCustomReport" runat="server" NavigateUrl="~/Admin/Reports/CustomReport.aspx" Text="Custom report" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phQuantifiableQuestions" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlQuantifiableQuestions" runat="server" NavigateUrl="~/Admin/Reports/QuantifiableQuestionsSetup.aspx" Text="Quantifiable questions" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phOppeIndividual" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlOppeIndividual" runat="server" NavigateUrl="~/Admin/Reports/OppeIndividual.aspx" Text="OPPE individual" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phOppeGrouped" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlOppeGrouped" runat="server" NavigateUrl="~/Admin/Reports/OppeGrouped.aspx" Text="OPPE grouped" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phClinicalDivisionPicker" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlClinicalDivisionPicker" runat="server" NavigateUrl="~/Admin/Reports/ClinicalDivisionDashboard.aspx" Text="Clinical division dashboard" /></li>
        </asp:PlaceHolder>
    </ul>
</asp:Content>
