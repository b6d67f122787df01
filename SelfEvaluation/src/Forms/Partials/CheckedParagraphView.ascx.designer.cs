namespace SelfEvaluation.Forms.Partials
{
    public partial class CheckedParagraphView
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phField;

        protected global::System.Web.UI.WebControls.PlaceHolder phScripts;

        protected global::System.Web.UI.WebControls.Literal ltrTextAreaId;
    }
}
