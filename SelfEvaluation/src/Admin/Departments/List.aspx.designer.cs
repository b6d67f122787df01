namespace SelfEvaluation.Admin.Departments
{
    public partial class List
    {
        protected global::System.Web.UI.WebControls.Repeater rptDepartments;

        protected global::System.Web.UI.WebControls.HiddenField hfDepartmentId;

        protected global::System.Web.UI.WebControls.TextBox tbDepartmentName;

        protected global::System.Web.UI.WebControls.TextBox tbDepartmentActive;

        protected global::System.Web.UI.WebControls.HiddenField hfDivisionId;

        protected global::System.Web.UI.WebControls.TextBox tbDivisionName;

        protected global::System.Web.UI.WebControls.TextBox tbDivisionActive;

        protected global::System.Web.UI.WebControls.HiddenField hfSubdivisionId;

        protected global::System.Web.UI.WebControls.TextBox tbSubdivisionName;

        protected global::System.Web.UI.WebControls.TextBox tbSubdivisionActive;
    }
}
