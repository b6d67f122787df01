namespace SelfEvaluation.Admin.Reports
{
    public partial class Home
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;
        protected global::System.Web.UI.WebControls.PlaceHolder phEvaluationCount;
        protected global::System.Web.UI.WebControls.HyperLink hlEvaluationCount;
        protected global::System.Web.UI.WebControls.PlaceHolder phWorkflowProgress;
        protected global::System.Web.UI.WebControls.HyperLink hlWorkflowProgress;
        protected global::System.Web.UI.WebControls.PlaceHolder phFacultyStatus;
        protected global::System.Web.UI.WebControls.HyperLink hlFacultyStatus;
        protected global::System.Web.UI.WebControls.PlaceHolder phCustomReport;
        protected global::System.Web.UI.WebControls.HyperLink hlCustomReport;
        protected global::System.Web.UI.WebControls.PlaceHolder phQuantifiableQuestions;
        protected global::System.Web.UI.WebControls.HyperLink hlQuantifiableQuestions;
        protected global::System.Web.UI.WebControls.PlaceHolder phOppeIndividual;
        protected global::System.Web.UI.WebControls.HyperLink hlOppeIndividual;
        protected global::System.Web.UI.WebControls.PlaceHolder phOppeGrouped;
        protected global::System.Web.UI.WebControls.HyperLink hlOppeGrouped;
        protected global::System.Web.UI.WebControls.PlaceHolder phClinicalDivisionPicker;
        protected global::System.Web.UI.WebControls.HyperLink hlClinicalDivisionPicker;
    }
}
