<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Users.Import" Title="Import users" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Users/List.aspx" Text="Return to the user list" />
    <h1><asp:Literal ID="ltrPageTitle" runat="server" Text="Import Users" /></h1>
    <asp:ValidationSummary ID="vsErrors" runat="server" CssClass="error" />
    <asp:Panel ID="pnlInputForm" runat="server">
        <p>
            An Excel workbook (.xlsx): its first worksheet, one user a row below a heading row, in the columns
            A username, B email, C employee number, D first name, E middle name, F last name, G user type,
            H can be delegate (yes/no), I exclude from workflow (yes/no), J evaluation required, K not required reason,
            L not required other, M department, N primary division, O primary subdivision, P rank,
            Q to Z the usernames of the workflow steps in order. Rows whose user type is not known are left out.
        </p>
        <p>
            <asp:Label ID="lblUserFile" runat="server" AssociatedControlID="fuUserFile" Text="File" /><br />
            <asp:FileUpload ID="fuUserFile" runat="server" />
            <asp:RequiredFieldValidator ID="rfvUserFile" runat="server" ControlToValidate="fuUserFile" ErrorMessage="Please choose a file to import." Display="None" />
        </p>
        <asp:Button ID="btnImportUsers" runat="server" Text="Import users" OnClick="btnImportUsers_Click" />
    </asp:Panel>
    <asp:Panel ID="pnlResults" runat="server" Visible="false">
        <p>The users were imported.</p>
        <p><a href="<%= ResolveUrl("~/Admin/Users/List.aspx") %>">Go to the user list</a></p>
    </asp:Panel>
</asp:Content>
