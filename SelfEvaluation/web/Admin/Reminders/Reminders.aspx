<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reminders.Reminders" Title="Reminders" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <telerik:RadScriptManager ID="rsmScripts" runat="server" />
    <h1>Send reminders</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Home.aspx" Text="Return to administration" /></p>
    <asp:Panel ID="pnlSetup" runat="server">
        <p>Department<br /><asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" /></p>
        <p>Division<br /><asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" /></p>
        <p>Subdivision<br /><asp:DropDownList ID="ddlSubdivision" runat="server" /></p>
        <p><asp:CheckBox ID="cbSubmitters" runat="server" Text="Faculty who have not submitted their evaluation" /></p>
        <p><asp:CheckBox ID="cbReviewers" runat="server" Text="Reviewers with evaluations waiting in their queue" /></p>
        <asp:Button ID="btnSendReminders" runat="server" Text="Send reminders" OnClick="btnSendReminders_Click" />
    </asp:Panel>
    <asp:Panel ID="pnlResult" runat="server" Visible="false">
        <p>The reminders have been sent.</p>
        <asp:Panel ID="pnlErrors" runat="server" Visible="false">
            <p>These reminders could not be sent:</p>
            <telerik:RadGrid ID="rgErrors" runat="server">
                <MasterTableView AutoGenerateColumns="false">
                    <Columns>
                        <telerik:GridBoundColumn DataField="User.DisplayName" HeaderText="User" UniqueName="User" />
                        <telerik:GridBoundColumn DataField="Status" HeaderText="Problem" />
                    </Columns>
                </MasterTableView>
            </telerik:RadGrid>
        </asp:Panel>
        <asp:Button ID="btnDone" runat="server" Text="Done" OnClick="btnDone_Click" />
    </asp:Panel>
</asp:Content>
