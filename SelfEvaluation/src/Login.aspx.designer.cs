namespace SelfEvaluation
{
    public partial class Login
    {
        protected global::System.Web.UI.WebControls.Panel pnlError;

        protected global::System.Web.UI.WebControls.TextBox tbLogin;

        protected global::System.Web.UI.WebControls.TextBox tbPassword;
    }
}
