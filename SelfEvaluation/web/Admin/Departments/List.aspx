<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Departments.List" Title="Departments" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Departments</h1>
    <p>Select a department, division or subdivision to edit it; the forms below then also add divisions to the selected
        department and subdivisions to the selected division.</p>
    <asp:Repeater ID="rptDepartments" runat="server">
        <HeaderTemplate><ul class="departments"></HeaderTemplate>
        <ItemTemplate>
            <li class="department">
                <%# HttpUtility.HtmlEncode(Eval("Name")) %><%# (bool)Eval("Active") ? "" : " (inactive)" %>
                <a href="#" onclick="return selectUnit(this);"
                    data-department='<%# HttpUtility.HtmlAttributeEncode(Eval("Id") + "|" + Eval("Active").ToString().ToLower() + "|" + Eval("Name")) %>'>Select</a>
                <asp:Repeater ID="rptDivisions" runat="server" DataSource='<%# Eval("Divisions") %>'>
                    <HeaderTemplate><ul class="divisions"></HeaderTemplate>
                    <ItemTemplate>
                        <li class="division">
                            <%# HttpUtility.HtmlEncode(Eval("Name")) %><%# (bool)Eval("Active") ? "" : " (inactive)" %>
                            <a href="#" onclick="return selectUnit(this);"
                                data-department='<%# HttpUtility.HtmlAttributeEncode(Eval("Department.Id") + "|" + Eval("Department.Active").ToString().ToLower() + "|" + Eval("Department.Name")) %>'
                                data-division='<%# HttpUtility.HtmlAttributeEncode(Eval("Id") + "|" + Eval("Active").ToString().ToLower() + "|" + Eval("Name")) %>'>Select</a>
                            <asp:Repeater ID="rptSubdivisions" runat="server" DataSource='<%# Eval("Subdivisions") %>'>
                                <HeaderTemplate><ul class="subdivisions"></HeaderTemplate>
                                <ItemTemplate>
                                    <li class="subdivision">
                                        <%# HttpUtility.HtmlEncode(Eval("Name")) %><%# (bool)Eval("Active") ? "" : " (inactive)" %>
                                        <a href="#" onclick="return selectUnit(this);"
                                            data-department='<%# HttpUtility.HtmlAttributeEncode(Eval("Division.Department.Id") + "|" + Eval("Division.Department.Active").ToString().ToLower() + "|" + Eval("Division.Department.Name")) %>'
                                            data-division='<%# HttpUtility.HtmlAttributeEncode(Eval("Division.Id") + "|" + Eval("Division.Active").ToString().ToLower() + "|" + Eval("Division.Name")) %>'
                                            data-subdivision='<%# HttpUtility.HtmlAttributeEncode(Eval("Id") + "|" + Eval("Active").ToString().ToLower() + "|" + Eval("Name")) %>'>Select</a>
                                    </li>
                                </ItemTemplate>
                                <FooterTemplate></ul></FooterTemplate>
                            </asp:Repeater>
                        </li>
                    </ItemTemplate>
                    <FooterTemplate></ul></FooterTemplate>
                </asp:Repeater>
            </li>
        </ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>

    <fieldset>
        <legend>Department <a href="#" onclick="return selectUnit(null);">(new)</a></legend>
        <asp:HiddenField ID="hfDepartmentId" runat="server" />
        <p>
            <asp:Label ID="lblDepartmentName" runat="server" AssociatedControlID="tbDepartmentName" Text="Name" /><br />
            <asp:TextBox ID="tbDepartmentName" runat="server" />
        </p>
        <p>
            <asp:Label ID="lblDepartmentActive" runat="server" AssociatedControlID="tbDepartmentActive" Text="Active (true or false)" /><br />
            <asp:TextBox ID="tbDepartmentActive" runat="server" Text="true" />
        </p>
        <asp:Button ID="btnSaveDepartment" runat="server" Text="Save department" OnClick="btnSaveDepartment_Click" />
        <asp:Button ID="btnDeleteDepartment" runat="server" Text="Delete department" OnClick="btnDeleteDepartment_Click" OnClientClick="return confirm('Delete this department?');" />
    </fieldset>

    <fieldset>
        <legend>Division of the department above</legend>
        <asp:HiddenField ID="hfDivisionId" runat="server" />
        <p>
            <asp:Label ID="lblDivisionName" runat="server" AssociatedControlID="tbDivisionName" Text="Name" /><br />
            <asp:TextBox ID="tbDivisionName" runat="server" />
        </p>
        <p>
            <asp:Label ID="lblDivisionActive" runat="server" AssociatedControlID="tbDivisionActive" Text="Active (true or false)" /><br />
            <asp:TextBox ID="tbDivisionActive" runat="server" Text="true" />
        </p>
        <asp:Button ID="btnSaveDivision" runat="server" Text="Save division" OnClick="btnSaveDivision_Click" />
        <asp:Button ID="btnDeleteDivision" runat="server" Text="Delete division" OnClick="btnDeleteDivision_Click" OnClientClick="return confirm('Delete this division?');" />
    </fieldset>

    <fieldset>
        <legend>Subdivision of the division above</legend>
        <asp:HiddenField ID="hfSubdivisionId" runat="server" />
        <p>
            <asp:Label ID="lblSubdivisionName" runat="server" AssociatedControlID="tbSubdivisionName" Text="Name" /><br />
            <asp:TextBox ID="tbSubdivisionName" runat="server" />
        </p>
        <p>
            <asp:Label ID="lblSubdivisionActive" runat="server" AssociatedControlID="tbSubdivisionActive" Text="Active (true or false)" /><br />
            <asp:TextBox ID="tbSubdivisionActive" runat="server" Text="true" />
        </p>
        <asp:Button ID="btnSaveSubdivision" runat="server" Text="Save subdivision" OnClick="btnSaveSubdivision_Click" />
        <asp:Button ID="btnDeleteSubdivision" runat="server" Text="Delete subdivision" OnClick="btnDeleteSubdivision_Click" OnClientClick="return confirm('Delete this subdivision?');" />
    </fieldset>

    <script type="text/javascript">
        // A unit's data is "id|active|name"; a level the link does not name is cleared (a new one).
        function setUnit(idField, nameField, activeField, data) {
            var parts = data ? data.split('|') : ['', 'true', ''];
            document.getElementById(idField).value = parts[0];
            document.getElementById(activeField).value = parts[1];
            document.getElementById(nameField).value = parts.slice(2).join('|');
        }
        function selectUnit(link) {
            setUnit('<%= hfDepartmentId.ClientID %>', '<%= tbDepartmentName.ClientID %>', '<%= tbDepartmentActive.ClientID %>', link && link.getAttribute('data-department'));
            setUnit('<%= hfDivisionId.ClientID %>', '<%= tbDivisionName.ClientID %>', '<%= tbDivisionActive.ClientID %>', link && link.getAttribute('data-division'));
            setUnit('<%= hfSubdivisionId.ClientID %>', '<%= tbSubdivisionName.ClientID %>', '<%= tbSubdivisionActive.ClientID %>', link && link.getAttribute('data-subdivision'));
            return false;
        }
    </script>
</asp:Content>
