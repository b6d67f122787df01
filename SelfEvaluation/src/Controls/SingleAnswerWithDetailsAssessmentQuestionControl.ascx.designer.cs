namespace SelfEvaluation.Controls
{
    public partial class SingleAnswerWithDetailsAssessmentQuestionControl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phEditMode;
        protected global::System.Web.UI.WebControls.Literal ltrEditModeQuestionBefore;
        protected global::System.Web.UI.WebControls.DropDownList ddlEditModeAnswers;
        protected global::System.Web.UI.WebControls.Literal ltrEditModeQuestionAfter;
        protected global::System.Web.UI.WebControls.Panel pnlEditModeDetails;
        protected global::System.Web.UI.WebControls.CustomValidator cvEditModeDetails;
        protected global::System.Web.UI.WebControls.TextBox tbEditModeDetails;
        protected global::System.Web.UI.WebControls.PlaceHolder phViewMode;
        protected global::System.Web.UI.WebControls.Literal ltrViewModeQuestionBefore;
        protected global::System.Web.UI.WebControls.Literal ltrViewModeAnswers;
        protected global::System.Web.UI.WebControls.Literal ltrViewModeQuestionAfter;
        protected global::System.Web.UI.WebControls.Panel pnlViewModeDetails;
        protected global::System.Web.UI.WebControls.Literal ltrViewModeDetails;
    }
}
