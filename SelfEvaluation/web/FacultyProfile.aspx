<%@ Page Language="C#" MasterPageFile="~/MasterPages/Main.Master" Inherits="SelfEvaluation.FacultyProfile" Title="Faculty Profile" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <telerik:RadScriptManager ID="rsmScripts" runat="server" />
    <h1>Faculty Profile</h1>
    <p><asp:HyperLink ID="hlDelegateQueueLink" runat="server" NavigateUrl="~/DelegateQueue.aspx" Text="Delegate queue" /></p>
    <table class="grid profile">
        <tr><th>Username</th><td><asp:Label ID="lblUsername" runat="server" /></td></tr>
        <tr><th>Name</th><td><asp:Label ID="lblDisplayName" runat="server" /></td></tr>
        <tr><th>Hospital title</th><td><asp:Label ID="lblHospitalTitle" runat="server" /></td></tr>
        <tr><th>Hospital effective date</th><td><asp:Label ID="lblHospitalEffectiveDate" runat="server" /></td></tr>
        <tr><th>Medical school title</th><td><asp:Label ID="lblMedicalSchoolTitle" runat="server" /></td></tr>
        <tr><th>Medical school effective date</th><td><asp:Label ID="lblMedicalSchoolEffectiveDate" runat="server" /></td></tr>
        <tr><th>Division</th><td><asp:Label ID="lblPrimaryDivision" runat="server" /></td></tr>
        <tr><th>Subdivision</th><td><asp:Label ID="lblPrimarySubdivision" runat="server" /></td></tr>
        <tr><th>Clinical division</th><td><asp:Label ID="lblClinicalDivision" runat="server" /></td></tr>
    </table>
    <h2>Self-evaluations</h2>
    <telerik:RadGrid ID="rgQueue" runat="server" AutoGenerateColumns="false" CssClass="grid"
        OnNeedDataSource="rgQueue_NeedDataSource" OnItemDataBound="rgQueue_ItemDataBound">
        <MasterTableView AutoGenerateColumns="false" NoMasterRecordsText="You have no self-evaluations.">
            <Columns>
                <telerik:GridBoundColumn DataField="EvaluationYear" HeaderText="Year" />
                <telerik:GridBoundColumn DataField="ResponseType" HeaderText="Type" />
                <telerik:GridBoundColumn DataField="Status" HeaderText="Status" />
                <telerik:GridBoundColumn DataField="Level" HeaderText="Workflow step" />
                <telerik:GridTemplateColumn UniqueName="CV" HeaderText="CV">
                    <ItemTemplate><asp:HyperLink ID="hlCvDownload" runat="server" Text="CV" /></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridTemplateColumn UniqueName="Actions" HeaderText="Actions">
                    <ItemTemplate>
                        <asp:HyperLink ID="hlViewLink" runat="server" />
                        <asp:HyperLink ID="hlEditLink" runat="server" />
                        <asp:LinkButton ID="lbRecallLink" runat="server" OnClick="recallLink_Click" />
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
</asp:Content>
