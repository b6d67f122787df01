<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.Comments" %>
<asp:Panel ID="pnlComments" runat="server" CssClass="comments">
    <h2><%= Title %></h2>
    <asp:HiddenField ID="hfResponseId" runat="server" />
    <asp:Repeater ID="rptComments" runat="server">
        <ItemTemplate>
            <div class="comment">
                <div class="comment-header"><%# Eval("User.DisplayName") %>, <%# FormatDate(Eval("CreatedOn")) %></div>
                <div class="comment-text"><%# Eval("Text") %></div>
            </div>
        </ItemTemplate>
    </asp:Repeater>
    <asp:PlaceHolder ID="phCommentInput" runat="server">
        <asp:TextBox ID="tbCommentText" runat="server" TextMode="MultiLine" Rows="4" Columns="80" />
        <asp:Button ID="btnSaveComment" runat="server" Text="Save comment" />
    </asp:PlaceHolder>
</asp:Panel>
