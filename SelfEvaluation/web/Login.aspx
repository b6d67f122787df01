<%@ Page Language="C#" MasterPageFile="~/MasterPages/Main.Master" Inherits="SelfEvaluation.Login" Title="Log in" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Log in</h1>
    <asp:Panel ID="pnlError" runat="server" Visible="false" CssClass="error">
        Your account could not be loaded. Please contact the system administrator.
    </asp:Panel>
    <asp:ValidationSummary ID="vsLogin" runat="server" CssClass="error" />
    <p>
        <asp:Label ID="lblLogin" runat="server" AssociatedControlID="tbLogin" Text="Username" /><br />
        <asp:TextBox ID="tbLogin" runat="server" />
        <asp:RequiredFieldValidator ID="rfvLogin" runat="server" ControlToValidate="tbLogin" ErrorMessage="Please enter your username." Display="None" />
    </p>
    <p>
        <asp:Label ID="lblPassword" runat="server" AssociatedControlID="tbPassword" Text="Password" /><br />
        <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" />
    </p>
    <asp:Button ID="btnLogin" runat="server" Text="Log in" OnClick="btnLogin_Click" />
</asp:Content>
