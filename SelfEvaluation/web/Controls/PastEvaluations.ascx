<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.PastEvaluations" %>
<div class="past-evaluations">
    <h2>Past evaluations</h2>
    <asp:Repeater ID="rptPastEvaluations" runat="server">
        <HeaderTemplate><ul></HeaderTemplate>
        <ItemTemplate>
            <li><asp:HyperLink ID="hlPastEvaluation" runat="server" NavigateUrl='<%# "~/ViewResponse.aspx?responseId=" + Eval("Id") %>'
                Text='<%# Eval("Evaluation.Year") + " " + Eval("ResponseType") + " (" + Eval("Status") + ")" %>' /></li>
        </ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
    <asp:PlaceHolder ID="phNoPastEvaluations" runat="server">
        <p>No past evaluations.</p>
    </asp:PlaceHolder>
</div>
