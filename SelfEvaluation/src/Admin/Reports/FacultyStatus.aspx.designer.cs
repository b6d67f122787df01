namespace SelfEvaluation.Admin.Reports
{
    public partial class FacultyStatus
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;

        protected global::System.Web.UI.WebControls.DropDownList ddlStatus;

        protected global::System.Web.UI.WebControls.DropDownList ddlReviewType;

        protected global::System.Web.UI.WebControls.DropDownList ddlYear;

        protected global::System.Web.UI.WebControls.DropDownList ddlDepartment;

        protected global::System.Web.UI.WebControls.DropDownList ddlDivision;

        protected global::System.Web.UI.WebControls.DropDownList ddlSubdivision;

        protected global::System.Web.UI.WebControls.Panel pnlRunButton;

        protected global::System.Web.UI.WebControls.Button btnRun;
    }
}
