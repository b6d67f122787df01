namespace SelfEvaluation.Admin.Reports
{
    public partial class DataExport
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;
        protected global::System.Web.UI.WebControls.DropDownList ddlDepartment;
        protected global::System.Web.UI.WebControls.DropDownList ddlDivision;
        protected global::System.Web.UI.WebControls.DropDownList ddlYear;
        protected global::System.Web.UI.WebControls.Button btnExport;
        protected global::System.Web.UI.WebControls.Table tblResponseCounts;
    }
}
