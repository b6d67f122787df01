namespace SelfEvaluation.MasterPages
{
    public partial class TwoColumn
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm mainForm;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder pageBodyContentPlaceHolder;
    }
}
