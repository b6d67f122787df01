<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.FormFiles.List" Title="Form files" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Home.aspx" Text="Return to administration" /></p>
    <h1>Form files</h1>
    <asp:Panel ID="pnlFlash" runat="server" Visible="false" CssClass="error" />
    <p><a href="<%= ResolveUrl("~/Admin/FormFiles/AddOrEdit.aspx") %>">Add a form file</a></p>

    <telerik:RadGrid ID="rgFormFiles" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="25"
        OnNeedDataSource="rgFormFiles_NeedDataSource" OnItemDataBound="rgFormFiles_ItemDataBound">
        <MasterTableView DataKeyNames="Id" AutoGenerateColumns="false" PageSize="25" NoMasterRecordsText="There are no form files.">
            <Columns>
                <telerik:GridHyperLinkColumn HeaderText="File" UniqueName="Filename" DataTextField="Filename"
                    DataNavigateUrlFields="Id" DataNavigateUrlFormatString="~/FormFileDownload.ashx?id={0}" />
                <telerik:GridBoundColumn DataField="Type" HeaderText="Type" />
                <telerik:GridBoundColumn DataField="Size" HeaderText="Size (bytes)" />
                <telerik:GridBoundColumn DataField="UpdatedAt" HeaderText="Uploaded" DataFormatString="{0:MM/dd/yyyy}" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
</asp:Content>
