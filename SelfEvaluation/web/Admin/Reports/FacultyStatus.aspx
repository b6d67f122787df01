<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.FacultyStatus" Title="Faculty Status" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Faculty status</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>
        Status
        <asp:DropDownList ID="ddlStatus" runat="server">
            <asp:ListItem Text="All" Value="All" />
            <asp:ListItem Text="Not Started" Value="Not Started" />
            <asp:ListItem Text="Started" Value="Started" />
            <asp:ListItem Text="At Delegate" Value="At Delegate" />
            <asp:ListItem Text="At Division Chief" Value="At Division Chief" />
            <asp:ListItem Text="At Department Chair" Value="At Department Chair" />
            <asp:ListItem Text="Completed" Value="Completed" />
        </asp:DropDownList>
        Review type
        <asp:DropDownList ID="ddlReviewType" runat="server">
            <asp:ListItem Text="All" Value="All" />
            <asp:ListItem Text="Full" Value="Full" />
            <asp:ListItem Text="Abbreviated" Value="Abbreviated" />
        </asp:DropDownList>
        Year
        <asp:DropDownList ID="ddlYear" runat="server" />
    </p>
    <p>
        Department
        <asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" />
        Division
        <asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" />
        Subdivision
        <asp:DropDownList ID="ddlSubdivision" runat="server" />
    </p>
    <asp:Panel ID="pnlRunButton" runat="server">
        <asp:Button ID="btnRun" runat="server" Text="Export to Excel" OnClick="btnRun_Click" />
    </asp:Panel>
</asp:Content>
