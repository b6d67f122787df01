/*
 * Renders one question whose text holds a single {0} placeholder, filling the placeholder with
 * either a dropdown of the question's choices in edit mode or the encoded stored answer in view
 * mode. The owning panel must set Question, Mode and Answer before this control's Init.
 */
using System;
using System.Web;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.ValueTypes;

namespace SelfEvaluation.Controls
{
    public class SingleAnswerAssessmentQuestionControl : System.Web.UI.UserControl, IAssessmentQuestionControl
    {
        protected System.Web.UI.WebControls.PlaceHolder phEditMode;
        protected System.Web.UI.WebControls.Literal ltrEditModeQuestionBefore;
        protected System.Web.UI.WebControls.DropDownList ddlEditModeAnswers;
        protected System.Web.UI.WebControls.Literal ltrEditModeQuestionAfter;
        protected System.Web.UI.WebControls.PlaceHolder phViewMode;
        protected System.Web.UI.WebControls.Literal ltrViewModeQuestionBefore;
        protected System.Web.UI.WebControls.Literal ltrViewModeAnswers;
        protected System.Web.UI.WebControls.Literal ltrViewModeQuestionAfter;

        /// <summary>
        /// Holds the stored answer given through the Answer setter until OnInit applies it.
        /// </summary>
        private string _answer;

        public QuestionMode Mode { get; set; }

        public SingleAnswerAssessmentQuestion Question { get; set; }

        /// <summary>
        /// The getter reads the dropdown's current selection, so after a postback it returns what
        /// the user picked rather than the stored value.
        /// </summary>
        public string Answer
        {
            get { return ddlEditModeAnswers.SelectedValue; }
            set { _answer = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            string[] splits = Question.QuestionText.Split(new string[] { "{0}" }, StringSplitOptions.None);
            if (Mode == QuestionMode.Edit)
            {
                ltrEditModeQuestionBefore.Text = splits[0];
                ltrEditModeQuestionAfter.Text = splits[1];

                foreach (string s in Question.Choices)
                {
                    ddlEditModeAnswers.Items.Add(new System.Web.UI.WebControls.ListItem(s, s));
                }

                // Preselects the stored answer among the choices, so the dropdown opens on the
                // existing value.
                ddlEditModeAnswers.SelectedValue = _answer;
                phViewMode.Visible = false;
            }
            else
            {
                ltrViewModeQuestionBefore.Text = splits[0];
                ltrViewModeQuestionAfter.Text = splits[1];
                // Encoded because the answer is written into a Literal, which emits its text as
                // raw HTML.
                ltrViewModeAnswers.Text = HttpUtility.HtmlEncode(_answer);
                phEditMode.Visible = false;
            }
        }
    }
}
