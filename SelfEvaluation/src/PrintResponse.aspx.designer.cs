namespace SelfEvaluation
{
    public partial class PrintResponse
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phPrintResponse;
    }
}
