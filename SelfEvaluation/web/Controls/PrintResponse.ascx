<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.PrintResponse" %>
<%@ Register TagPrefix="se" TagName="Comments" Src="~/Controls/Comments.ascx" %>
<h1><asp:Literal ID="ltrPageTitle" runat="server" /></h1>
<asp:PlaceHolder ID="phAuthorizationError" runat="server" Visible="false">
    <p class="error">You do not have permission to view this response.</p>
</asp:PlaceHolder>
<asp:PlaceHolder ID="phPageContent" runat="server">
    <table class="grid">
        <tr><th>Username</th><td><asp:Label ID="lblUsername" runat="server" /></td></tr>
        <tr><th>Name</th><td><asp:Label ID="lblDisplayName" runat="server" /></td></tr>
        <tr><th>Hospital title</th><td><asp:Label ID="lblHospitalTitle" runat="server" /></td></tr>
        <tr><th>Hospital effective date</th><td><asp:Label ID="lblHospitalEffectiveDate" runat="server" /></td></tr>
        <tr><th>Medical school title</th><td><asp:Label ID="lblMedicalSchoolTitle" runat="server" /></td></tr>
        <tr><th>Medical school effective date</th><td><asp:Label ID="lblMedicalSchoolEffectiveDate" runat="server" /></td></tr>
        <tr><th>Division</th><td><asp:Label ID="lblDivision" runat="server" /></td></tr>
        <tr><th>Subdivision</th><td><asp:Label ID="lblSubdivision" runat="server" /></td></tr>
        <tr><th>Clinical division</th><td><asp:Label ID="lblClinicalDivision" runat="server" /></td></tr>
    </table>
    <asp:PlaceHolder ID="phFormObjects" runat="server" />
    <se:Comments ID="downwardComments" runat="server" />
    <se:Comments ID="upwardComments" runat="server" />
    <asp:PlaceHolder ID="phAssessments" runat="server" />
</asp:PlaceHolder>
