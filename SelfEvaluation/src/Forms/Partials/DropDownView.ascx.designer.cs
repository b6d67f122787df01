namespace SelfEvaluation.Forms.Partials
{
    public partial class DropDownView
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phField;
    }
}
