namespace SelfEvaluation.Admin.Reports
{
    public partial class QuantifiableQuestions
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;
        protected global::System.Web.UI.WebControls.DropDownList ddlExportScope;
        protected global::System.Web.UI.WebControls.DropDownList ddlExportDestination;
        protected global::System.Web.UI.WebControls.HiddenField hfExportIds;
        protected global::System.Web.UI.WebControls.Button btnExportExcel;
        protected global::System.Web.UI.WebControls.Button btnExportCVs;
        protected global::System.Web.UI.WebControls.Table tblAnswerData;
    }
}
