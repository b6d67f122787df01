namespace SelfEvaluation.Admin.Reports
{
    public partial class OppeIndividual
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;

        protected global::System.Web.UI.WebControls.DropDownList ddlYear;

        protected global::System.Web.UI.WebControls.DropDownList ddlUser;

        protected global::System.Web.UI.WebControls.Button btnRun;

        protected global::System.Web.UI.WebControls.Table tblResponseCounts;
    }
}
