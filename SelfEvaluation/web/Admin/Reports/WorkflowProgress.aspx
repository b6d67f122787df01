<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.WorkflowProgress" Title="Workflow Progress" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Workflow progress</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>
        Show meeting date
        <asp:DropDownList ID="ddlShowMeetingDate" runat="server" AutoPostBack="true">
            <asp:ListItem Text="No" Value="No" />
            <asp:ListItem Text="Yes" Value="Yes" />
        </asp:DropDownList>
        Exclude secondary appointments
        <asp:DropDownList ID="ddlExcludeSecondary" runat="server" AutoPostBack="true">
            <asp:ListItem Text="No" Value="No" />
            <asp:ListItem Text="Yes" Value="Yes" />
        </asp:DropDownList>
        Review type
        <asp:DropDownList ID="ddlReviewType" runat="server" AutoPostBack="true">
            <asp:ListItem Text="All" Value="All" />
            <asp:ListItem Text="Full" Value="Full" />
            <asp:ListItem Text="Abbreviated" Value="Abbreviated" />
        </asp:DropDownList>
        Year
        <asp:DropDownList ID="ddlYear" runat="server" AutoPostBack="true" />
    </p>
    <p>
        Department
        <asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" />
        Division
        <asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" />
        Subdivision
        <asp:DropDownList ID="ddlSubdivision" runat="server" AutoPostBack="true" />
    </p>
    <asp:Table ID="tblResponseCounts" runat="server" CssClass="grid workflow-progress" EnableViewState="false" />
    <p>
        Export
        <asp:DropDownList ID="ddlExportScope" runat="server">
            <asp:ListItem Text="Selected responses" Value="Selected" />
            <asp:ListItem Text="All responses" Value="All" />
        </asp:DropDownList>
        to
        <asp:DropDownList ID="ddlExportDestination" runat="server">
            <asp:ListItem Text="Excel" Value="Excel" />
            <asp:ListItem Text="E-mail" Value="Email" />
        </asp:DropDownList>
        <asp:Button ID="btnExportExcel" runat="server" Text="Export" OnClick="btnExportExcel_Click" OnClientClick="return exportResponses(true);" />
        <asp:Button ID="btnExportCVs" runat="server" Text="Download CVs" OnClick="btnExportCVs_Click" OnClientClick="return exportResponses(false);" />
        <asp:HiddenField ID="hfExportIds" runat="server" />
    </p>
    <script type="text/javascript">
        var table = document.getElementById('<%= tblResponseCounts.ClientID %>');
        function level(row) { return parseInt(/level(\d+)/.exec(row.className)[1], 10); }
        function rowsUnder(row) {
            var rows = [], next = row.nextElementSibling;
            while (next && level(next) > level(row)) { rows.push(next); next = next.nextElementSibling; }
            return rows;
        }
        function responseRows(rows) {
            return rows.filter(function (r) { return r.getAttribute('data-type') == 'response'; });
        }
        function check(rows, value) {
            rows.forEach(function (r) { r.querySelectorAll('input[type=checkbox]').forEach(function (cb) { cb.checked = value; }); });
        }
        var allRows = Array.prototype.slice.call(table.rows);
        allRows.forEach(function (row) {
            var controls = row.querySelector('.select-controls');
            if (controls) {
                row.addEventListener('mouseenter', function () { controls.style.display = 'inline'; });
                row.addEventListener('mouseleave', function () { controls.style.display = 'none'; });
            }
            var link;
            if ((link = row.querySelector('.select-all'))) link.onclick = function () { check(allRows, true); };
            if ((link = row.querySelector('.select-children'))) link.onclick = function () { check([row].concat(rowsUnder(row)), true); };
            if ((link = row.querySelector('.deselect-all'))) link.onclick = function () { check(allRows, false); };
            row.cells[1].onclick = function () {
                var under = rowsUnder(row), open = under.length > 0 && under[0].style.display == 'none';
                under.forEach(function (r) { if (!open || level(r) == level(row) + 1) r.style.display = open ? '' : 'none'; });
            };
        });
        function exportResponses(excel) {
            var all = document.getElementById('<%= ddlExportScope.ClientID %>').value == 'All';
            var rows = responseRows(allRows).filter(function (r) { return all || r.querySelector('input[type=checkbox]').checked; });
            if (excel && document.getElementById('<%= ddlExportDestination.ClientID %>').value == 'Email') {
                window.location.href = 'mailto:' + rows.map(function (r) { return r.getAttribute('data-email'); }).join(';');
                return false;
            }
            document.getElementById('<%= hfExportIds.ClientID %>').value = rows.map(function (r) { return r.getAttribute('data-id'); }).join(',');
            return true;
        }
    </script>
</asp:Content>
