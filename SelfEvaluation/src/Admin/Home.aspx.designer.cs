namespace SelfEvaluation.Admin
{
    public partial class Home
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phDepartments;
        protected global::System.Web.UI.WebControls.HyperLink hlDepartments;
        protected global::System.Web.UI.WebControls.PlaceHolder phUsers;
        protected global::System.Web.UI.WebControls.HyperLink hlUsers;
        protected global::System.Web.UI.WebControls.PlaceHolder phEvaluations;
        protected global::System.Web.UI.WebControls.HyperLink hlEvaluations;
        protected global::System.Web.UI.WebControls.PlaceHolder phEvaluationQueue;
        protected global::System.Web.UI.WebControls.HyperLink hlEvaluationQueue;
        protected global::System.Web.UI.WebControls.PlaceHolder phReminders;
        protected global::System.Web.UI.WebControls.HyperLink hlReminders;
        protected global::System.Web.UI.WebControls.PlaceHolder phReminderTemplates;
        protected global::System.Web.UI.WebControls.HyperLink hlReminderTemplates;
        protected global::System.Web.UI.WebControls.PlaceHolder phReports;
        protected global::System.Web.UI.WebControls.HyperLink hlReports;
        protected global::System.Web.UI.WebControls.PlaceHolder phImpersonate;
        protected global::System.Web.UI.WebControls.HyperLink hlImpersonate;
        protected global::System.Web.UI.WebControls.PlaceHolder phPermissionsError;
    }
}
