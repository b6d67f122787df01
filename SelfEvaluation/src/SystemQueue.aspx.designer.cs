namespace SelfEvaluation
{
    public partial class SystemQueue
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlEvaluationYear;
        protected global::System.Web.UI.WebControls.DropDownList ddlDepartment;
        protected global::System.Web.UI.WebControls.DropDownList ddlDivision;
        protected global::System.Web.UI.WebControls.TextBox tbDisplayName;
        protected global::System.Web.UI.WebControls.Button btnFilter;
        protected global::Telerik.Web.UI.RadGrid rgQueue;
    }
}
