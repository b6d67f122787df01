<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.OppeCompliance" %>
<div class="oppe-compliance">
    <h2>OPPE compliance</h2>
    <p>
        Clinical credentials:
        <asp:RadioButton ID="rbClinicalCredentialsYes" runat="server" GroupName="ClinicalCredentials" Text="Yes" />
        <asp:RadioButton ID="rbClinicalCredentialsNo" runat="server" GroupName="ClinicalCredentials" Text="No" />
    </p>
    <p>
        Quality assessed:
        <asp:RadioButton ID="rbQualityAssessedYes" runat="server" GroupName="QualityAssessed" Text="Yes" />
        <asp:RadioButton ID="rbQualityAssessedNo" runat="server" GroupName="QualityAssessed" Text="No" />
    </p>
    <p>
        Issues discussed:
        <asp:DropDownList ID="ddlIssuesDiscussed" runat="server">
            <asp:ListItem Text="" Value="" />
            <asp:ListItem Text="Yes" Value="Yes" />
            <asp:ListItem Text="No" Value="No" />
        </asp:DropDownList>
    </p>
    <p>Comments:<br /><asp:TextBox ID="tbComments" runat="server" TextMode="MultiLine" Rows="4" Columns="80" /></p>
    <p>Reviewer: <asp:TextBox ID="tbOppeReviewer" runat="server" /></p>
    <p>Review date: <asp:TextBox ID="tbOppeReviewDate" runat="server" /></p>
</div>
