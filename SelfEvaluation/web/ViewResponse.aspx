<%@ Page Language="C#" MasterPageFile="~/MasterPages/Main.Master" Inherits="SelfEvaluation.ViewResponse" Title="View response" %>
<%@ Register TagPrefix="se" TagName="PastEvaluations" Src="~/Controls/PastEvaluations.ascx" %>
<%@ Register TagPrefix="se" TagName="Comments" Src="~/Controls/Comments.ascx" %>
<%@ Register TagPrefix="se" TagName="OppeCompliance" Src="~/Controls/OppeCompliance.ascx" %>
<%@ Register TagPrefix="se" TagName="ResponseAddenda" Src="~/Controls/ResponseAddenda.ascx" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1><asp:Literal ID="ltrPageTitle" runat="server" /></h1>
    <asp:HiddenField ID="hfResponse" runat="server" />
    <asp:HiddenField ID="hfUser" runat="server" />
    <p>
        <asp:HyperLink ID="hlReturnLink" runat="server" Text="Return" />
        <asp:HyperLink ID="hlCreatePdf" runat="server" Text="Print" />
    </p>
    <p class="actions">
        <asp:Button ID="btnSaveTop" runat="server" Text="Save" OnClick="btnSave_Click" />
        <asp:DropDownList ID="ddlMoveNextTop" runat="server" />
        <asp:Button ID="btnMoveNextTop" runat="server" CommandArgument="Top" OnCommand="btnMoveNext_Click" />
        <asp:DropDownList ID="ddlMovePreviousTop" runat="server" />
        <asp:Button ID="btnMovePreviousTop" runat="server" CommandArgument="Top" OnCommand="btnMovePrevious_Click" />
    </p>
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
    <se:PastEvaluations ID="pastEvaluations" runat="server" />
    <asp:PlaceHolder ID="phCurriculumVitaeSection" runat="server">
        <h2>Curriculum vitae</h2>
        <asp:PlaceHolder ID="phNoCurriculumVitaeTop" runat="server">
            <p>No curriculum vitae has been uploaded yet. You can upload one here:</p>
        </asp:PlaceHolder>
        <asp:PlaceHolder ID="phNoCurriculumVitaeNoManage" runat="server" Visible="false">
            <p>No curriculum vitae has been uploaded.</p>
        </asp:PlaceHolder>
        <p>
            <asp:HyperLink ID="hlCurriculumVitae" runat="server" Text="Curriculum vitae" />
            <asp:FileUpload ID="fuCurriculumVitae" runat="server" />
        </p>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phMeetingDate" runat="server">
        <p>
            Meeting date:
            <asp:TextBox ID="tbMeetingDate" runat="server" />
            <asp:Literal ID="ltrMeetingDate" runat="server" />
            <asp:CustomValidator ID="cvMeetingDate" runat="server" OnServerValidate="ValidateMeetingDate" CssClass="error" Text="Please enter the meeting date." />
        </p>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phFormObjects" runat="server" />
    <se:ResponseAddenda ID="responseAddenda" runat="server" />
    <se:Comments ID="downwardComments" runat="server" />
    <se:Comments ID="upwardComments" runat="server" />
    <se:OppeCompliance ID="oppeCompliance" runat="server" />
    <asp:PlaceHolder ID="phAssessments" runat="server" />
    <p class="actions">
        <asp:Button ID="btnSaveBottom" runat="server" Text="Save" OnClick="btnSave_Click" />
        <asp:DropDownList ID="ddlMoveNextBottom" runat="server" />
        <asp:Button ID="btnMoveNextBottom" runat="server" CommandArgument="Bottom" OnCommand="btnMoveNext_Click" />
        <asp:DropDownList ID="ddlMovePreviousBottom" runat="server" />
        <asp:Button ID="btnMovePreviousBottom" runat="server" CommandArgument="Bottom" OnCommand="btnMovePrevious_Click" />
    </p>
</asp:Content>
