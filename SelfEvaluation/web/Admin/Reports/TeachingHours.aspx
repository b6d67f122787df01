<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.TeachingHours" Title="Teaching Hours Report" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Teaching hours report</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>Department<br /><asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" /></p>
    <p>Year<br /><asp:DropDownList ID="ddlYear" runat="server" /></p>
    <asp:Panel ID="pnlRunButton" runat="server">
        <p><asp:Button ID="btnRun" runat="server" Text="Export to Excel" OnClick="btnRun_Click" /></p>
    </asp:Panel>
</asp:Content>
