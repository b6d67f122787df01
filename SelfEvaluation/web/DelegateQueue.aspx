<%@ Page Language="C#" MasterPageFile="~/MasterPages/Main.Master" Inherits="SelfEvaluation.DelegateQueue" Title="Queue" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <asp:HiddenField ID="hfUser" runat="server" />
    <p>
        <asp:HyperLink ID="hlAdminHomeLink" runat="server" NavigateUrl="~/Admin/Home.aspx" Text="Administration" />
        <asp:HyperLink ID="hlFacultyProfileLink" runat="server" NavigateUrl="~/FacultyProfile.aspx" Text="My Evaluations" />
        <asp:LinkButton ID="lbToggleAlterEgo" runat="server" Visible="false" OnClick="lbToggleAlterEgo_Click" />
    </p>
    <h1><asp:Literal ID="ltrPageTitle" runat="server" /></h1>
    <p>
        Show
        <asp:DropDownList ID="ddlShow" runat="server" />
        Year
        <asp:DropDownList ID="ddlEvaluationYear" runat="server" />
        Last name
        <asp:TextBox ID="tbDisplayName" runat="server" />
        Per page
        <asp:DropDownList ID="ddlShowCount" runat="server">
            <asp:ListItem Text="25" Value="25" />
            <asp:ListItem Text="50" Value="50" />
            <asp:ListItem Text="100" Value="100" />
        </asp:DropDownList>
        <asp:Button ID="btnFilter" runat="server" Text="Go" OnClick="btnGo_Click" />
    </p>
    <asp:Panel ID="pnlErrors" runat="server" Visible="false" CssClass="error">
        <asp:BulletedList ID="blErrors" runat="server" />
    </asp:Panel>
    <telerik:RadGrid ID="rgQueue" runat="server" AllowPaging="true" PageSize="25" AutoGenerateColumns="false"
        OnNeedDataSource="rgQueue_NeedDataSource" OnItemDataBound="rgQueue_ItemDataBound" OnPageSizeChanged="rgQueue_PageSizeChanged">
        <MasterTableView AutoGenerateColumns="false" PageSize="25" NoMasterRecordsText="No responses in this queue.">
            <Columns>
                <telerik:GridTemplateColumn UniqueName="Select" HeaderText="">
                    <ItemTemplate>
                        <asp:CheckBox ID="cbSelect" runat="server" />
                        <asp:HiddenField ID="hfResponseId" runat="server" />
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridBoundColumn DataField="UserDisplayName" HeaderText="Name" />
                <telerik:GridBoundColumn DataField="PrimaryDelegateDisplayName" HeaderText="Primary Delegate" />
                <telerik:GridBoundColumn DataField="SecondaryDelegateDisplayName" HeaderText="Secondary Delegate" />
                <telerik:GridTemplateColumn UniqueName="ReviewType" HeaderText="Review">
                    <ItemTemplate><asp:Literal ID="ltrReviewType" runat="server" /></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridBoundColumn DataField="ResponseType" HeaderText="Type" />
                <telerik:GridBoundColumn DataField="Level" HeaderText="Level" />
                <telerik:GridBoundColumn DataField="Status" HeaderText="Status" />
                <telerik:GridTemplateColumn UniqueName="Actions" HeaderText="">
                    <ItemTemplate>
                        <asp:HyperLink ID="hlCvDownload" runat="server" Text="CV" />
                        <asp:HyperLink ID="hlView" runat="server" Text="View" />
                        <asp:LinkButton ID="lbRecall" runat="server" Text="Recall" OnClick="lbRecall_Click" />
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <asp:Panel ID="pnlWithSelected" runat="server">
        With selected:
        <asp:Button ID="btnApprove" runat="server" OnClick="btnApprove_Click" />
        <asp:Button ID="btnReject" runat="server" OnClick="btnReject_Click" />
    </asp:Panel>
    <telerik:RadWindow ID="rwMoveNext" runat="server" Title="Submit">
        <ContentTemplate>
            <p>Submit the selected responses?</p>
            <asp:Button ID="btnApproveAction" runat="server" Text="Submit" OnClick="btnApprove_Click" />
        </ContentTemplate>
    </telerik:RadWindow>
</asp:Content>
