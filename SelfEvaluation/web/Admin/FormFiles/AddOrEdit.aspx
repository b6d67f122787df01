<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.FormFiles.AddOrEdit" Title="Form file" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <p><a href="<%= ResolveUrl("~/Admin/FormFiles/List.aspx") %>">Return to the form files</a></p>
    <h1><asp:Literal ID="ltrPageTitle" runat="server" Text="Add a form file" /></h1>
    <asp:Panel ID="pnlErrors" runat="server" Visible="false" CssClass="error" />
    <p>
        <asp:Label ID="lblFormFile" runat="server" AssociatedControlID="fuFormFile" Text="File" /><br />
        <asp:FileUpload ID="fuFormFile" runat="server" />
    </p>
    <asp:Button ID="btnSaveFormFile" runat="server" Text="Save" OnClick="btnSaveFormFile_Click" />
</asp:Content>
