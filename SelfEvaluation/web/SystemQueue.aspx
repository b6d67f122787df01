<%@ Page Language="C#" MasterPageFile="~/MasterPages/Main.Master" Inherits="SelfEvaluation.SystemQueue" Title="Evaluation Queue" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Evaluation Queue</h1>
    <p>
        Year
        <asp:DropDownList ID="ddlEvaluationYear" runat="server" />
        Department
        <asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlDepartment_SelectedIndexChanged" />
        Division
        <asp:DropDownList ID="ddlDivision" runat="server" />
        Last name
        <asp:TextBox ID="tbDisplayName" runat="server" />
        <asp:Button ID="btnFilter" runat="server" Text="Go" OnClick="btnGo_Click" />
    </p>
    <telerik:RadGrid ID="rgQueue" runat="server" AllowPaging="true" PageSize="50" AutoGenerateColumns="false"
        OnNeedDataSource="rgQueue_NeedDataSource">
        <MasterTableView AutoGenerateColumns="false" PageSize="50" NoMasterRecordsText="No responses.">
            <Columns>
                <telerik:GridBoundColumn DataField="UserDisplayName" HeaderText="Name" />
                <telerik:GridBoundColumn DataField="DepartmentName" HeaderText="Department" />
                <telerik:GridBoundColumn DataField="PrimaryDivisionName" HeaderText="Division" />
                <telerik:GridBoundColumn DataField="Level" HeaderText="Level" />
                <telerik:GridBoundColumn DataField="Status" HeaderText="Status" />
                <telerik:GridHyperLinkColumn UniqueName="View" Text="View" DataNavigateUrlFields="ResponseId"
                    DataNavigateUrlFormatString="~/ViewResponse.aspx?responseId={0}" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
</asp:Content>
