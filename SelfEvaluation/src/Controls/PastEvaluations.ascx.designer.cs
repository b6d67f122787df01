namespace SelfEvaluation.Controls
{
    public partial class PastEvaluations
    {
        protected global::System.Web.UI.WebControls.Repeater rptPastEvaluations;

        protected global::System.Web.UI.WebControls.PlaceHolder phNoPastEvaluations;
    }
}
