<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.ReminderTemplates.List" Title="Reminder templates" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <h1>Reminder templates</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Home.aspx" Text="Return to administration" />
       | <a href="AddOrEdit.aspx">Add a template</a></p>
    <asp:Panel ID="pnlFlash" runat="server" />
    <asp:HiddenField ID="hfTemplateId" runat="server" />
    <asp:HiddenField ID="hfSortExpression" runat="server" />
    <asp:HiddenField ID="hfSortDirection" runat="server" />
    <asp:HiddenField ID="hfPageIndex" runat="server" />
    <telerik:RadGrid ID="rgTemplates" runat="server" AllowPaging="true" AllowSorting="true"
        OnNeedDataSource="rgTemplates_NeedDataSource" OnItemDataBound="rgTemplates_ItemDataBound">
        <MasterTableView AutoGenerateColumns="false" DataKeyNames="Id" PageSize="25" NoMasterRecordsText="No reminder templates.">
            <Columns>
                <telerik:GridBoundColumn DataField="Type" HeaderText="Type" />
                <telerik:GridBoundColumn DataField="Subject" HeaderText="Subject" />
                <telerik:GridTemplateColumn UniqueName="Active" HeaderText="Active">
                    <ItemTemplate><%# (bool)Eval("Active") ? "Yes" : "No" %></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridHyperLinkColumn UniqueName="Edit" Text="Edit" DataNavigateUrlFields="Id" DataNavigateUrlFormatString="~/Admin/ReminderTemplates/AddOrEdit.aspx?id={0}" />
                <telerik:GridTemplateColumn UniqueName="Delete">
                    <ItemTemplate><a href="#" onclick="document.getElementById('<%= hfTemplateId.ClientID %>').value = '<%# Eval("Id") %>'; document.getElementById('<%= btnDeleteTemplate.ClientID %>').click(); return false;">Delete</a></ItemTemplate>
                </telerik:GridTemplateColumn>
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <asp:Button ID="btnDeleteTemplate" runat="server" Text="Delete" OnClick="btnDeleteTemplate_Click" style="display: none;" />
</asp:Content>
