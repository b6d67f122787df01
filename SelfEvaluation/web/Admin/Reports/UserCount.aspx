<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.UserCount" Title="User Count" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>User count</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>
        Show users
        <asp:DropDownList ID="ddlShowUsers" runat="server">
            <asp:ListItem Text="No" Value="No" />
            <asp:ListItem Text="Yes" Value="Yes" />
        </asp:DropDownList>
        Exclude secondary appointments
        <asp:DropDownList ID="ddlExcludeSecondary" runat="server">
            <asp:ListItem Text="No" Value="No" />
            <asp:ListItem Text="Yes" Value="Yes" />
        </asp:DropDownList>
        Review type
        <asp:DropDownList ID="ddlReviewType" runat="server">
            <asp:ListItem Text="All" Value="All" />
            <asp:ListItem Text="Full" Value="Full" />
            <asp:ListItem Text="Abbreviated" Value="Abbreviated" />
        </asp:DropDownList>
    </p>
    <p>
        Department
        <asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" />
        Division
        <asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" />
        Subdivision
        <asp:DropDownList ID="ddlSubdivision" runat="server" />
        <asp:Button ID="btnRun" runat="server" Text="Run report" OnClick="btnRun_Click" />
    </p>
    <asp:Table ID="tblUserCounts" runat="server" CssClass="grid" EnableViewState="false" />
</asp:Content>
