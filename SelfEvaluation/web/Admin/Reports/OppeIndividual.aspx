<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.OppeIndividual" Title="OPPE Individual Report" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>OPPE individual report</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>
        Year <asp:DropDownList ID="ddlYear" runat="server" />
        User <asp:DropDownList ID="ddlUser" runat="server" />
        <asp:Button ID="btnRun" runat="server" Text="Run report" OnClick="btnRun_Click" />
    </p>
    <asp:Table ID="tblResponseCounts" runat="server" CssClass="reportList" />
</asp:Content>
