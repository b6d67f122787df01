<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.ClinicalDivisionDashboard" Title="Clinical Division Dashboard" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Clinical division dashboard</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>Faculty whose clinical division differs between the sources: click the division to keep for each, then save.</p>
    <asp:HiddenField ID="hidChoices" runat="server" />
    <asp:HiddenField ID="hidCount" runat="server" />
    <asp:Label ID="lblResults" runat="server" />
    <p><asp:Button ID="btnSave" runat="server" Text="Save choices" /></p>
    <script type="text/javascript">
        // Marks the chosen cell of a row and keeps one "userId,divisionId" choice per row in hidChoices.
        var choices = {};
        function setchoice(row, column, userId, divisionId) {
            for (var c = 1; c <= 4; c++) {
                var cell = document.getElementById('td_' + row + '_' + c);
                if (cell) cell.style.fontWeight = (c == column) ? 'bold' : '';
            }
            choices[row] = userId + ',' + divisionId;
            var list = [];
            for (var r = 1; r < parseInt(document.getElementById('<%= hidCount.ClientID %>').value, 10); r++) {
                if (choices[r]) list.push(choices[r]);
            }
            document.getElementById('<%= hidChoices.ClientID %>').value = list.join('|');
        }
    </script>
</asp:Content>
