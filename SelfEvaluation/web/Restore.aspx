<%@ Page Language="C#" MasterPageFile="~/MasterPages/Main.Master" Inherits="SelfEvaluation.Restore" Title="Restore a response" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Restore a response</h1>
    <p>Upload the response's JSON file (Id, EvaluationId, UserId, CvFileName and its ResponseValues): the response and
       its values that are missing from the database are recreated.</p>
    <p><asp:FileUpload ID="fuResponseJson" runat="server" /></p>
    <asp:Button ID="btnRestore" runat="server" Text="Restore" OnClick="btnRestore_Click" />
</asp:Content>
