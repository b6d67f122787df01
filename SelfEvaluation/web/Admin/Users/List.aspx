<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Users.List" Title="Users" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Home.aspx" Text="Return to administration" />
    <h1>Users</h1>
    <asp:Panel ID="pnlFlash" runat="server" Visible="false" CssClass="error" />
    <p>
        <asp:Label ID="lblDepartment" runat="server" AssociatedControlID="ddlDepartment" Text="Department" />
        <asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" />
        <asp:Label ID="lblDivision" runat="server" AssociatedControlID="ddlDivision" Text="Division" />
        <asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" />
        <asp:Label ID="lblSubdivision" runat="server" AssociatedControlID="ddlSubdivision" Text="Subdivision" />
        <asp:DropDownList ID="ddlSubdivision" runat="server" />
        <asp:Label ID="lblNameFilter" runat="server" AssociatedControlID="tbNameFilter" Text="Name" />
        <asp:TextBox ID="tbNameFilter" runat="server" />
        <asp:Button ID="btnFilter" runat="server" Text="Filter" OnClick="btnFilter_Click" />
    </p>
    <p>
        <asp:HyperLink ID="hlAddUser" runat="server" NavigateUrl="~/Admin/Users/AddOrEdit.aspx" Text="Add a user" />
        | <asp:HyperLink ID="hlImport" runat="server" NavigateUrl="~/Admin/Users/Import.aspx" Text="Import users" />
        | <asp:HyperLink ID="hlExport" runat="server" Text="Export users" />
    </p>
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <telerik:RadGrid ID="rgUsers" runat="server" AllowPaging="true" AllowSorting="true" AutoGenerateColumns="false" PageSize="25"
        OnNeedDataSource="rgUsers_NeedDataSource" OnItemDataBound="rgUsers_ItemDataBound">
        <MasterTableView DataKeyNames="Id" AutoGenerateColumns="false" NoMasterRecordsText="No users match the filter.">
            <Columns>
                <telerik:GridHyperLinkColumn UniqueName="Name" HeaderText="Name" SortExpression="DisplayName" DataTextField="DisplayName"
                    DataNavigateUrlFields="Id" DataNavigateUrlFormatString="AddOrEdit.aspx?id={0}" />
                <telerik:GridBoundColumn DataField="Login" HeaderText="Username" />
                <telerik:GridBoundColumn DataField="UserType" HeaderText="User type" />
                <telerik:GridBoundColumn DataField="Department.Name" UniqueName="Department" HeaderText="Department" SortExpression="" />
                <telerik:GridBoundColumn DataField="Email" HeaderText="Email" />
                <telerik:GridTemplateColumn UniqueName="Actions" HeaderText="" SortExpression="">
                    <ItemTemplate>
                        <a href="#" onclick="return deleteUser(<%# Eval("Id") %>);">Delete</a>
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <asp:HiddenField ID="hfUserId" runat="server" />
    <asp:Button ID="btnDeleteUser" runat="server" Text="Delete user" OnClick="btnDeleteUser_Click" style="display:none;" />
    <asp:HiddenField ID="hfDepartmentFilter" runat="server" />
    <asp:HiddenField ID="hfDivisionFilter" runat="server" />
    <asp:HiddenField ID="hfSubdivisionFilter" runat="server" />
    <asp:HiddenField ID="hfNameFilter" runat="server" />
    <asp:HiddenField ID="hfSortExpression" runat="server" />
    <asp:HiddenField ID="hfSortDirection" runat="server" />
    <asp:HiddenField ID="hfPageIndex" runat="server" />
    <script type="text/javascript">
        function deleteUser(id) {
            if (!confirm('Delete this user?')) return false;
            document.getElementById('<%= hfUserId.ClientID %>').value = id;
            document.getElementById('<%= btnDeleteUser.ClientID %>').click();
            return false;
        }
    </script>
</asp:Content>
