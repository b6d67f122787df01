namespace SelfEvaluation
{
    public partial class DelegateQueue
    {
        protected global::System.Web.UI.WebControls.HiddenField hfUser;
        protected global::System.Web.UI.WebControls.LinkButton lbToggleAlterEgo;
        protected global::System.Web.UI.WebControls.HyperLink hlAdminHomeLink;
        protected global::System.Web.UI.WebControls.HyperLink hlFacultyProfileLink;
        protected global::System.Web.UI.WebControls.Literal ltrPageTitle;
        protected global::System.Web.UI.WebControls.DropDownList ddlShow;
        protected global::System.Web.UI.WebControls.DropDownList ddlEvaluationYear;
        protected global::System.Web.UI.WebControls.TextBox tbDisplayName;
        protected global::System.Web.UI.WebControls.DropDownList ddlShowCount;
        protected global::System.Web.UI.WebControls.Button btnFilter;
        protected global::System.Web.UI.WebControls.Panel pnlErrors;
        protected global::System.Web.UI.WebControls.BulletedList blErrors;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::Telerik.Web.UI.RadGrid rgQueue;
        protected global::System.Web.UI.WebControls.Panel pnlWithSelected;
        protected global::System.Web.UI.WebControls.Button btnApprove;
        protected global::System.Web.UI.WebControls.Button btnApproveAction;
        protected global::System.Web.UI.WebControls.Button btnReject;
        protected global::Telerik.Web.UI.RadWindow rwMoveNext;
    }
}
