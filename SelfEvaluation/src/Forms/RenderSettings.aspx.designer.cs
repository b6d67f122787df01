namespace SelfEvaluation.Forms
{
    public partial class RenderSettings
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm settingsControlForm;
        protected global::System.Web.UI.WebControls.PlaceHolder phSettingsControl;
    }
}
