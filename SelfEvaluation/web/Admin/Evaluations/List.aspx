<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Evaluations.List" Title="Evaluations" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Home.aspx" Text="Return to administration" /></p>
    <h1>Evaluations</h1>
    <asp:Panel ID="pnlFlash" runat="server" CssClass="error" />
    <p><a href="<%= ResolveUrl("~/Evaluations/Build.aspx") %>">Create an evaluation</a></p>

    <telerik:RadGrid ID="rgEvaluations" runat="server" AutoGenerateColumns="false"
        OnNeedDataSource="rgEvaluations_NeedDataSource" OnItemDataBound="rgEvaluations_ItemDataBound">
        <MasterTableView DataKeyNames="Id" AutoGenerateColumns="false" NoMasterRecordsText="There are no evaluations.">
            <Columns>
                <telerik:GridBoundColumn DataField="Department.Name" HeaderText="Department" UniqueName="Department" />
                <telerik:GridBoundColumn DataField="Year" HeaderText="Year" />
                <telerik:GridBoundColumn DataField="ReviewType" HeaderText="Review type" />
                <telerik:GridBoundColumn DataField="Status" HeaderText="Status" />
                <telerik:GridTemplateColumn UniqueName="Actions" HeaderText="Actions">
                    <ItemTemplate>
                        <asp:PlaceHolder ID="phEditLink" runat="server">
                            <a href="<%# ResolveUrl("~/Evaluations/Build.aspx?evaluationId=" + Eval("Id")) %>">Edit</a>
                        </asp:PlaceHolder>
                        <a href="#" onclick="return showCopyEvaluation(this);">Copy</a>
                        <asp:PlaceHolder ID="phDeleteLink" runat="server">
                            <a href="#" onclick="return deleteEvaluation(this);">Delete</a>
                        </asp:PlaceHolder>
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>

    <asp:HiddenField ID="hfEvaluationId" runat="server" />
    <asp:HiddenField ID="hfDepartmentId" runat="server" />
    <asp:HiddenField ID="hfYear" runat="server" />
    <asp:HiddenField ID="hfReviewType" runat="server" />

    <div id="copyEvaluation" style="display: none;">
        <h2>Copy the evaluation</h2>
        <p>
            <asp:Label ID="lblDepartmentForCopy" runat="server" AssociatedControlID="ddlDepartmentForCopy" Text="Department" /><br />
            <asp:DropDownList ID="ddlDepartmentForCopy" runat="server" />
        </p>
        <p>
            <asp:Label ID="lblYearForCopy" runat="server" AssociatedControlID="ddlYearForCopy" Text="Year" /><br />
            <asp:DropDownList ID="ddlYearForCopy" runat="server" />
        </p>
        <p>
            <asp:Label ID="lblReviewTypeForCopy" runat="server" AssociatedControlID="ddlReviewTypeForCopy" Text="Review type" /><br />
            <asp:DropDownList ID="ddlReviewTypeForCopy" runat="server">
                <asp:ListItem Value="Full" Text="Full" />
                <asp:ListItem Value="Abbreviated" Text="Abbreviated" />
            </asp:DropDownList>
        </p>
        <asp:Button ID="btnCopyEvaluation" runat="server" Text="Copy" OnClick="btnCopyEvaluation_Click" OnClientClick="return copyEvaluation();" />
    </div>
    <asp:Button ID="btnDeleteEvaluation" runat="server" Text="Delete" OnClick="btnDeleteEvaluation_Click" style="display: none;" />

    <script type="text/javascript">
        // The grid rows carry the evaluation's id in data-id; the copy and delete buttons post it in hfEvaluationId.
        function evaluationIdOf(link) {
            var row = link;
            while (row && !row.getAttribute('data-id')) row = row.parentNode;
            return row.getAttribute('data-id');
        }
        function showCopyEvaluation(link) {
            document.getElementById('<%= hfEvaluationId.ClientID %>').value = evaluationIdOf(link);
            document.getElementById('copyEvaluation').style.display = 'block';
            return false;
        }
        function copyEvaluation() {
            document.getElementById('<%= hfDepartmentId.ClientID %>').value = document.getElementById('<%= ddlDepartmentForCopy.ClientID %>').value;
            document.getElementById('<%= hfYear.ClientID %>').value = document.getElementById('<%= ddlYearForCopy.ClientID %>').value;
            document.getElementById('<%= hfReviewType.ClientID %>').value = document.getElementById('<%= ddlReviewTypeForCopy.ClientID %>').value;
            return true;
        }
        function deleteEvaluation(link) {
            if (!confirm('Delete this evaluation?')) return false;
            document.getElementById('<%= hfEvaluationId.ClientID %>').value = evaluationIdOf(link);
            document.getElementById('<%= btnDeleteEvaluation.ClientID %>').click();
            return false;
        }
    </script>
</asp:Content>
