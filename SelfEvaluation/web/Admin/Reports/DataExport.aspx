<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.DataExport" Title="Data Export" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Data export</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>
        Department
        <asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" />
        Division
        <asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" />
        Evaluation
        <asp:DropDownList ID="ddlYear" runat="server" AutoPostBack="true" />
        <asp:Button ID="btnExport" runat="server" Text="Export to Excel" OnClick="btnExport_Click" />
    </p>
    <asp:Table ID="tblResponseCounts" runat="server" CssClass="grid" />
</asp:Content>
