<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.QuantifiableQuestionsSetup" Title="Quantifiable Questions Report" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Quantifiable questions report</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>Department<br /><asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" /></p>
    <p>Division<br /><asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" /></p>
    <p>Subdivision<br /><asp:DropDownList ID="ddlSubdivision" runat="server" /></p>
    <p>Evaluation<br /><asp:DropDownList ID="ddlYear" runat="server" AutoPostBack="true" /></p>
    <p>Exclude secondary evaluations<br />
        <asp:DropDownList ID="ddlExcludeSecondary" runat="server">
            <asp:ListItem Text="No" Value="false" />
            <asp:ListItem Text="Yes" Value="true" />
        </asp:DropDownList>
    </p>
    <p>Show free text<br />
        <asp:DropDownList ID="ddlShowFreeText" runat="server">
            <asp:ListItem Text="No" Value="false" />
            <asp:ListItem Text="Yes" Value="true" />
        </asp:DropDownList>
    </p>
    <asp:HiddenField ID="hfQuestionIds" runat="server" />
    <asp:Repeater ID="rptFormObjects" runat="server" OnItemDataBound="rptFormObjects_ItemDataBound">
        <HeaderTemplate>
            <table class="reportList">
                <tr class="level1"><th>Select</th><th>Question</th><th>Type</th></tr>
        </HeaderTemplate>
        <ItemTemplate>
                <tr class="answer">
                    <td><asp:Literal ID="ltrSelect" runat="server" /></td>
                    <td><asp:Literal ID="ltrText" runat="server" /></td>
                    <td><asp:Literal ID="ltrType" runat="server" /></td>
                </tr>
        </ItemTemplate>
        <FooterTemplate>
            </table>
        </FooterTemplate>
    </asp:Repeater>
    <asp:Panel ID="pnlRunButton" runat="server">
        <p><input type="button" value="Run report" onclick="runReport();" /></p>
    </asp:Panel>
    <asp:Table ID="tblAnswerData" runat="server" />
    <script type="text/javascript">
        // The chosen questions go into hfQuestionIds and, with the filters, to QuantifiableQuestions.aspx.
        function runReport() {
            var ids = [], boxes = document.querySelectorAll('input.select-one');
            for (var i = 0; i < boxes.length; i++) {
                if (boxes[i].checked) ids.push(boxes[i].getAttribute('data-id'));
            }
            var hidden = document.getElementById('<%= hfQuestionIds.ClientID %>');
            hidden.value = ids.join(',');
            function value(id) { var list = document.getElementById(id); return list && list.selectedIndex >= 0 ? list.value : ''; }
            window.location = 'QuantifiableQuestions.aspx?departmentId=' + value('<%= ddlDepartment.ClientID %>') +
                '&divisionId=' + value('<%= ddlDivision.ClientID %>') +
                '&subdivisionId=' + value('<%= ddlSubdivision.ClientID %>') +
                '&evaluationId=' + value('<%= ddlYear.ClientID %>') +
                '&excludeSecondary=' + value('<%= ddlExcludeSecondary.ClientID %>') +
                '&showFreeText=' + value('<%= ddlShowFreeText.ClientID %>') +
                '&formObjectIds=' + hidden.value;
        }
    </script>
</asp:Content>
