<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Home" Title="Administration" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Administration</h1>
    <ul class="admin-links">
        <asp:PlaceHolder ID="phDepartments" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlDepartments" runat="server" NavigateUrl="~/Admin/Departments/List.aspx" Text="Departments" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phUsers" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlUsers" runat="server" NavigateUrl="~/Admin/Users/List.aspx" Text="Users" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phEvaluations" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlEvaluations" runat="server" NavigateUrl="~/Admin/Evaluations/List.aspx" Text="Evaluations" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phEvaluationQueue" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlEvaluationQueue" runat="server" Text="Evaluation queue" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phReminders" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlReminders" runat="server" NavigateUrl="~/Admin/Reminders/Reminders.aspx" Text="Reminders" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phReminderTemplates" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlReminderTemplates" runat="server" NavigateUrl="~/Admin/ReminderTemplates/List.aspx" Text="Reminder templates" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phReports" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlReports" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Reports" /></li>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phImpersonate" runat="server" Visible="false">
            <li><asp:HyperLink ID="hlImpersonate" runat="server" Text="Impersonate a user" /></li>
        </asp:PlaceHolder>
    </ul>
    <asp:PlaceHolder ID="phPermissionsError" runat="server" Visible="false">
        <p class="error">You do not have permission to view this page.</p>
    </asp:PlaceHolder>
</asp:Content>
