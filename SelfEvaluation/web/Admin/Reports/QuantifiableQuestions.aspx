<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.QuantifiableQuestions" Title="Quantifiable Questions Report" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Quantifiable questions report</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/QuantifiableQuestionsSetup.aspx" Text="Return to the report setup" /></p>
    <p>
        Export
        <asp:DropDownList ID="ddlExportScope" runat="server">
            <asp:ListItem Text="Selected responses" Value="Selected" />
            <asp:ListItem Text="All responses" Value="All" />
        </asp:DropDownList>
        to
        <asp:DropDownList ID="ddlExportDestination" runat="server">
            <asp:ListItem Text="Excel workbook" Value="Excel" />
            <asp:ListItem Text="CV files (zip)" Value="CVs" />
        </asp:DropDownList>
        <input type="button" value="Export" onclick="exportResponses();" />
        <asp:HiddenField ID="hfExportIds" runat="server" />
        <asp:Button ID="btnExportExcel" runat="server" Text="Export to Excel" OnClick="btnExportExcel_Click" style="display: none;" />
        <asp:Button ID="btnExportCVs" runat="server" Text="Export CVs" OnClick="btnExportCVs_Click" style="display: none;" />
        |
        <asp:LinkButton ID="lbExport" runat="server" Text="Export this table" OnClick="lbExport_Click" />
    </p>
    <asp:Table ID="tblAnswerData" runat="server" CssClass="reportList" />
    <script type="text/javascript">
        // A unit's checkbox shows its responses; the select links tick the boxes below them; the export sends
        // the ids of the selected (or all) responses in hfExportIds.
        function rowsAfter(row, stop) {
            var rows = [];
            for (var r = row.nextElementSibling; r && !stop(r); r = r.nextElementSibling) rows.push(r);
            return rows;
        }
        function isQuestion(r) { return r.className == 'questionText'; }
        function isUnit(r) { return r.className != 'select' && r.className != 'response'; }
        function setChecks(rows, on, onlyResponses) {
            for (var i = 0; i < rows.length; i++) {
                if (onlyResponses && rows[i].className != 'response') continue;
                if (on) rows[i].style.display = '';
                var boxes = rows[i].getElementsByTagName('input');
                for (var j = 0; j < boxes.length; j++) boxes[j].checked = on;
            }
        }
        document.addEventListener('click', function (e) {
            var target = e.target, row = target.closest('tr');
            if (!row || !row.closest('#<%= tblAnswerData.ClientID %>')) return;
            var below = isQuestion(row) ? rowsAfter(row, isQuestion) : rowsAfter(row, isUnit);
            var css = ' ' + target.className + ' ';
            if (css.indexOf(' select-all ') >= 0) setChecks(below, true, false);
            else if (css.indexOf(' select-children ') >= 0) setChecks(below, true, true);
            else if (css.indexOf(' deselect-all ') >= 0) setChecks(below, false, false);
            else if (target.type == 'checkbox' && row.className == 'answer') {
                for (var i = 0; i < below.length; i++) below[i].style.display = target.checked ? '' : 'none';
            }
        });
        function exportResponses() {
            var all = document.getElementById('<%= ddlExportScope.ClientID %>').value == 'All', ids = [];
            var rows = document.querySelectorAll('#<%= tblAnswerData.ClientID %> tr.response');
            for (var i = 0; i < rows.length; i++) {
                if (all || rows[i].getElementsByTagName('input')[0].checked) ids.push(rows[i].getAttribute('data-id'));
            }
            document.getElementById('<%= hfExportIds.ClientID %>').value = ids.join(',');
            var cvs = document.getElementById('<%= ddlExportDestination.ClientID %>').value == 'CVs';
            document.getElementById(cvs ? '<%= btnExportCVs.ClientID %>' : '<%= btnExportExcel.ClientID %>').click();
        }
    </script>
</asp:Content>
