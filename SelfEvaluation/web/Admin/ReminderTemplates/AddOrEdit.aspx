<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.ReminderTemplates.AddOrEdit" Title="Reminder template" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1><asp:Literal ID="ltrPageTitle" runat="server" Text="Add Reminder Template" /></h1>
    <asp:Panel ID="pnlErrors" runat="server" />
    <asp:Panel ID="pnlInputForm" runat="server">
        <p>Type<br />
            <asp:DropDownList ID="ddlType" runat="server">
                <asp:ListItem Text="" Value="" />
                <asp:ListItem Text="Submitter" Value="Submitter" />
                <asp:ListItem Text="Reviewer" Value="Reviewer" />
            </asp:DropDownList></p>
        <p>Active<br />
            <asp:DropDownList ID="ddlActive" runat="server">
                <asp:ListItem Text="Yes" Value="Yes" />
                <asp:ListItem Text="No" Value="No" />
            </asp:DropDownList></p>
        <p>Subject<br /><asp:TextBox ID="tbSubject" runat="server" Width="500px" /></p>
        <p>Body<br /><asp:TextBox ID="tbBody" runat="server" TextMode="MultiLine" Rows="12" Width="500px" /></p>
        <asp:Button ID="btnSaveTemplate" runat="server" Text="Save" OnClick="btnSaveTemplate_Click" />
    </asp:Panel>
</asp:Content>
