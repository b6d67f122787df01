<%@ Page Language="C#" Inherits="SelfEvaluation.Forms.RenderSettings" %>
<!DOCTYPE html>
<html>
<head><title>Form object settings</title></head>
<body>
    <form id="settingsControlForm" runat="server">
        <div id="settings-control">
            <asp:PlaceHolder ID="phSettingsControl" runat="server" />
        </div>
    </form>
</body>
</html>
