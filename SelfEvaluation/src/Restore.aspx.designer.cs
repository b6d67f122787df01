namespace SelfEvaluation
{
    public partial class Restore
    {
        protected global::System.Web.UI.WebControls.FileUpload fuResponseJson;
        protected global::System.Web.UI.WebControls.Button btnRestore;
    }
}
