namespace SelfEvaluation.Admin.Reports
{
    public partial class CustomReport
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;
        protected global::System.Web.UI.WebControls.DropDownList ddlExcludeSecondary;
        protected global::System.Web.UI.WebControls.DropDownList ddlDepartment;
        protected global::System.Web.UI.WebControls.DropDownList ddlDivision;
        protected global::System.Web.UI.WebControls.DropDownList ddlSubdivision;
        protected global::System.Web.UI.WebControls.HiddenField hfEvaluationsJson;
        protected global::System.Web.UI.WebControls.HiddenField hfFormObjectsJson;
        protected global::System.Web.UI.WebControls.HiddenField hfDivisionsJson;
        protected global::System.Web.UI.WebControls.HiddenField hfSubdivisionsJson;
        protected global::System.Web.UI.WebControls.HiddenField hfHospitalTitlesJson;
        protected global::System.Web.UI.WebControls.HiddenField hfMedSchoolTitlesJson;
        protected global::System.Web.UI.WebControls.DropDownList ddlExportScope;
        protected global::System.Web.UI.WebControls.DropDownList ddlExportDestination;
        protected global::System.Web.UI.WebControls.HiddenField hfExportExpressions;
        protected global::System.Web.UI.WebControls.HiddenField hfExportIds;
        protected global::System.Web.UI.WebControls.Button btnExportExcel;
    }
}
