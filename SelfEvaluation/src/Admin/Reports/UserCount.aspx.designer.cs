namespace SelfEvaluation.Admin.Reports
{
    public partial class UserCount
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;
        protected global::System.Web.UI.WebControls.DropDownList ddlShowUsers;
        protected global::System.Web.UI.WebControls.DropDownList ddlExcludeSecondary;
        protected global::System.Web.UI.WebControls.DropDownList ddlReviewType;
        protected global::System.Web.UI.WebControls.DropDownList ddlDepartment;
        protected global::System.Web.UI.WebControls.DropDownList ddlDivision;
        protected global::System.Web.UI.WebControls.DropDownList ddlSubdivision;
        protected global::System.Web.UI.WebControls.Button btnRun;
        protected global::System.Web.UI.WebControls.Table tblUserCounts;
    }
}
