<%@ Page Language="C#" MasterPageFile="~/MasterPages/Main.Master" Inherits="SelfEvaluation.EditResponse" Title="Self-Evaluation" %>
<%@ Register TagPrefix="se" TagName="Comments" Src="~/Controls/Comments.ascx" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <telerik:RadScriptManager ID="rsmScripts" runat="server" />
    <asp:PlaceHolder ID="phErrors" runat="server" Visible="false">
        <div class="error"><asp:PlaceHolder ID="phErrorText" runat="server" /></div>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phControls" runat="server">
        <asp:HiddenField ID="hfResponseId" runat="server" />
        <asp:HiddenField ID="hfResponse" runat="server" />
        <asp:HiddenField ID="hfUser" runat="server" />
        <h1><asp:Literal ID="ltrPageTitle" runat="server" /></h1>
        <div class="buttons">
            <asp:Button ID="btnSaveTop" runat="server" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnSubmitTop" runat="server" Text="Submit" OnClientClick="return showWindow('rwMoveNext');" />
        </div>
        <div class="curriculum-vitae">
            <strong>Curriculum vitae:</strong>
            <asp:PlaceHolder ID="phNoCurriculumVitaeTop" runat="server">none uploaded.</asp:PlaceHolder>
            <asp:HyperLink ID="hlCurriculumVitae" runat="server" Text="Download" Target="_blank" />
            Upload a new one:
            <asp:FileUpload ID="fuCurriculumVitae" runat="server" />
        </div>
        <div class="form-objects">
            <asp:PlaceHolder ID="phFormObjects" runat="server" />
        </div>
        <se:Comments ID="downwardComments" runat="server" />
        <div class="buttons">
            <asp:Button ID="btnSaveBottom" runat="server" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnSaveAction" runat="server" Text="Save and close" OnClick="btnSaveAndClose_Click" />
            <asp:Button ID="btnSubmitBottom" runat="server" Text="Submit" OnClientClick="return showWindow('rwMoveNext');" />
        </div>

        <telerik:RadWindow ID="rwAutoPopulate" runat="server" Title="Start from earlier answers?" VisibleOnPageLoad="true">
            <ContentTemplate>
                <p>You can fill this form with the answers of your last year's self-evaluation, or of your primary self-evaluation.</p>
                <asp:Button ID="btnUseLastYear" runat="server" Text="Use last year's answers" OnClientClick="return confirmAction('btnUseLastYearAction');" />
                <asp:Button ID="btnUsePrimary" runat="server" Text="Use my primary self-evaluation's answers" OnClientClick="return confirmAction('btnUsePrimaryAction');" />
                <asp:Button ID="btnSkipAutoPopulate" runat="server" Text="Start with an empty form" OnClientClick="return hideWindow('rwAutoPopulate');" />
                <asp:Button ID="btnUseLastYearAction" runat="server" Text="Use last year's answers" OnClick="btnUseLastYear_Click" style="display:none;" />
                <asp:Button ID="btnUsePrimaryAction" runat="server" Text="Use my primary self-evaluation's answers" OnClick="btnUsePrimary_Click" style="display:none;" />
            </ContentTemplate>
        </telerik:RadWindow>
        <telerik:RadWindow ID="rwMoveNext" runat="server" Title="Submit your self-evaluation">
            <ContentTemplate>
                <p>Once submitted, your self-evaluation goes to the next step of its workflow and cannot be edited any more.</p>
                <asp:Button ID="btnSubmitAction" runat="server" Text="Submit" OnClick="btnSubmit_Click" />
                <input type="button" value="Cancel" onclick="hideWindow('rwMoveNext');" />
            </ContentTemplate>
        </telerik:RadWindow>
        <telerik:RadWindow ID="rwError" runat="server" Title="Your self-evaluation could not be saved">
            <ContentTemplate>
                <p id="autoSaveError"></p>
                <input type="button" value="Close" onclick="hideWindow('rwError');" />
            </ContentTemplate>
        </telerik:RadWindow>
        <telerik:RadWindow ID="rwAutoSave" runat="server" Title="Saved automatically">
            <ContentTemplate>
                <p>Your self-evaluation is saved automatically every <%= GetAutoSaveInterval() %> minutes while this page is open.</p>
                <input type="button" value="Close" onclick="hideWindow('rwAutoSave');" />
            </ContentTemplate>
        </telerik:RadWindow>

        <script type="text/javascript">
            var windows = {
                rwAutoPopulate: '<%= rwAutoPopulate.ClientID %>', rwMoveNext: '<%= rwMoveNext.ClientID %>',
                rwError: '<%= rwError.ClientID %>', rwAutoSave: '<%= rwAutoSave.ClientID %>'
            };
            var actions = { btnUseLastYearAction: '<%= btnUseLastYearAction.ClientID %>', btnUsePrimaryAction: '<%= btnUsePrimaryAction.ClientID %>' };
            function showWindow(name) { document.getElementById(windows[name]).style.display = 'block'; return false; }
            function hideWindow(name) { document.getElementById(windows[name]).style.display = 'none'; return false; }
            function confirmAction(name) {
                if (confirm('The answers already entered in this form will be replaced. Continue?')) document.getElementById(actions[name]).click();
                return false;
            }

            // Auto-save: posts the form with action=SaveValues; the page saves the values and answers with JSON.
            (function () {
                var interval = <%= GetAutoSaveInterval() %>;
                var shownAutoSaveMessage = <%= GetShownAutoSaveMessage() %>;
                if (interval <= 0) return;
                setInterval(function () {
                    var form = document.forms[0];
                    var data = new FormData(form);
                    data.append('action', 'SaveValues');
                    var request = new XMLHttpRequest();
                    request.open('POST', form.action);
                    request.onload = function () {
                        var result = JSON.parse(request.responseText);
                        if (result.status == 'ok' && !shownAutoSaveMessage) {
                            shownAutoSaveMessage = true;
                            showWindow('rwAutoSave');
                        } else if (result.status == 'error') {
                            document.getElementById('autoSaveError').innerHTML = result.message;
                            showWindow('rwError');
                        }
                    };
                    request.send(data);
                }, interval * 60 * 1000);
            })();
        </script>
    </asp:PlaceHolder>
</asp:Content>
