namespace SelfEvaluation.Admin.Users
{
    public partial class List
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;

        protected global::System.Web.UI.WebControls.Panel pnlFlash;

        protected global::System.Web.UI.WebControls.DropDownList ddlDepartment;

        protected global::System.Web.UI.WebControls.DropDownList ddlDivision;

        protected global::System.Web.UI.WebControls.DropDownList ddlSubdivision;

        protected global::System.Web.UI.WebControls.TextBox tbNameFilter;

        protected global::System.Web.UI.WebControls.Button btnFilter;

        protected global::System.Web.UI.WebControls.HyperLink hlExport;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::Telerik.Web.UI.RadGrid rgUsers;

        protected global::System.Web.UI.WebControls.HiddenField hfUserId;

        protected global::System.Web.UI.WebControls.Button btnDeleteUser;

        protected global::System.Web.UI.WebControls.HiddenField hfDepartmentFilter;

        protected global::System.Web.UI.WebControls.HiddenField hfDivisionFilter;

        protected global::System.Web.UI.WebControls.HiddenField hfSubdivisionFilter;

        protected global::System.Web.UI.WebControls.HiddenField hfNameFilter;

        protected global::System.Web.UI.WebControls.HiddenField hfSortExpression;

        protected global::System.Web.UI.WebControls.HiddenField hfSortDirection;

        protected global::System.Web.UI.WebControls.HiddenField hfPageIndex;
    }
}
