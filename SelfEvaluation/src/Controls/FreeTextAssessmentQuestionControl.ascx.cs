/*
 * Renders one free-text assessment question either as an editable text box or as read-only text,
 * chosen once in OnInit from Mode; the host must set Mode, Question and Answer before OnInit runs,
 * because the stored answer is copied into the controls only there.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.ValueTypes;

namespace SelfEvaluation.Controls
{
    public class FreeTextAssessmentQuestionControl : System.Web.UI.UserControl, IAssessmentQuestionControl
    {
        protected Panel pnlEditMode;
        protected Literal ltrEditModeQuestion;
        protected TextBox tbEditModeAnswer;
        protected Panel pnlViewMode;
        protected Literal ltrViewModeQuestion;
        protected Literal ltrViewModeAnswer;

        public QuestionMode Mode { get; set; }
        public FreeTextAssessmentQuestion Question { get; set; }
        /// <summary>
        /// The getter reads the text box rather than the stored value, so after a postback in edit
        /// mode it returns what the user typed.
        /// </summary>
        public string Answer
        {
            get
            {
                return tbEditModeAnswer.Text;
            }
            set
            {
                _answer = value;
            }
        }
        string _answer = null;

        protected override void OnInit(EventArgs e)
        {
            if (Mode == QuestionMode.Edit)
            {
                ltrEditModeQuestion.Text = Question.QuestionText;
                tbEditModeAnswer.Text = _answer;
                pnlViewMode.Visible = false;
            }
            else
            {
                ltrViewModeQuestion.Text = Question.QuestionText;
                ltrViewModeAnswer.Text = HttpUtility.HtmlEncode(_answer);
                pnlEditMode.Visible = false;
            }
        }
    }
}
