<%@ Page Language="C#" MasterPageFile="~/MasterPages/Print.master" Inherits="SelfEvaluation.PrintResponse" Title="Print response" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <asp:PlaceHolder ID="phPrintResponse" runat="server" />
</asp:Content>
