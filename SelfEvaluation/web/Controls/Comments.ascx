<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.Comments" %>
<asp:Panel ID="pnlComments" runat="server" CssClass="comments">
    <h2><%= HttpUtility.HtmlEncode(Title) %></h2>
    <div class="comment-box" data-direction="<%= Direction %>">
        <asp:HiddenField ID="hfResponseId" runat="server" />
        <asp:Repeater ID="rptComments" runat="server">
            <ItemTemplate>
                <div class="comment">
                    <div class="heading"><%# HttpUtility.HtmlEncode(Eval("User.DisplayName")) %> - <%# FormatDate(Eval("CreatedOn")) %></div>
                    <div class="text"><%# HttpUtility.HtmlEncode(Eval("Text")) %></div>
                    <a href="#" onclick="return editComment(<%# Eval("Id") %>, this);">Edit</a>
                    <asp:PlaceHolder ID="phDeleteComment" runat="server" Visible='<%# CurrentUser.UserType == "System Administrator" %>'>
                        <a href="#" onclick="return deleteComment(<%# Eval("Id") %>);">Delete</a>
                    </asp:PlaceHolder>
                </div>
            </ItemTemplate>
        </asp:Repeater>
        <asp:PlaceHolder ID="phCommentInput" runat="server">
            <asp:TextBox ID="tbCommentText" runat="server" TextMode="MultiLine" Rows="4" Columns="80" /><br />
            <asp:Button ID="btnSaveComment" runat="server" Text="Save comment" OnClientClick="return createComment(this);" />
        </asp:PlaceHolder>
    </div>
</asp:Panel>
<script type="text/javascript">
    // Posts a comment action to HttpActionHandler.aspx, then shows the page again with the comments as stored.
    function postCommentAction(fields) {
        var request = new XMLHttpRequest();
        var body = [];
        for (var name in fields) body.push(name + "=" + encodeURIComponent(fields[name]));
        request.open("POST", "<%= ResolveUrl("~/HttpActionHandler.aspx") %>", false);
        request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        request.send(body.join("&"));
        window.location.href = window.location.href;
        return false;
    }
    function createComment(button) {
        var box = button.parentNode;
        while (box.className != "comment-box") box = box.parentNode;
        return postCommentAction({
            action: "CreateComment",
            response: JSON.stringify({ Id: parseInt(box.getElementsByTagName("input")[0].value, 10) }),
            comment: JSON.stringify({ Direction: box.getAttribute("data-direction"), Status: "Submitted", Text: box.getElementsByTagName("textarea")[0].value })
        });
    }
    function editComment(id, link) {
        var text = prompt("Comment", link.parentNode.getElementsByTagName("div")[1].innerText);
        if (text == null) return false;
        return postCommentAction({ action: "UpdateComment", comment: JSON.stringify({ Id: id, Status: "Submitted", Text: text }) });
    }
    function deleteComment(id) {
        if (!confirm("Delete this comment?")) return false;
        return postCommentAction({ action: "DeleteComment", commentId: id });
    }
</script>
