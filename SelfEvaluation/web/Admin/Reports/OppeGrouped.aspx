<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.OppeGrouped" Title="OPPE Grouped Report" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>OPPE grouped report</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>Year<br /><asp:DropDownList ID="ddlYear" runat="server" /></p>
    <p>Department<br /><asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" /></p>
    <p>Division<br /><asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" /></p>
    <p>Subdivision<br /><asp:DropDownList ID="ddlSubdivision" runat="server" /></p>
    <p>Exclude secondary evaluations<br />
        <asp:DropDownList ID="ddlExcludeSecondary" runat="server">
            <asp:ListItem Text="No" Value="No" />
            <asp:ListItem Text="Yes" Value="Yes" />
        </asp:DropDownList>
    </p>
    <p>Show users<br />
        <asp:DropDownList ID="ddlShowUsers" runat="server">
            <asp:ListItem Text="No" Value="No" />
            <asp:ListItem Text="Yes" Value="Yes" />
        </asp:DropDownList>
    </p>
    <p><asp:Button ID="btnRun" runat="server" Text="Run report" OnClick="btnRun_Click" /></p>
    <asp:Table ID="tblResponseCounts" runat="server" CssClass="reportList" />
</asp:Content>
