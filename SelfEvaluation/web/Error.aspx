<%@ Page Language="C#" MasterPageFile="~/MasterPages/Main.Master" Inherits="SelfEvaluation.Error" Title="Error" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Error</h1>
    <asp:Panel ID="pnlUserConfigError" runat="server" Visible="false" CssClass="error">
        Your user account is not fully configured for this application. Please contact the system administrator.
    </asp:Panel>
    <asp:Panel ID="pnlPermissionsError" runat="server" Visible="false" CssClass="error">
        You do not have permission to view this page.
    </asp:Panel>
    <asp:Panel ID="pnlGeneralError" runat="server" Visible="false" CssClass="error">
        An error occurred. Please try again or contact the system administrator.
    </asp:Panel>
</asp:Content>
