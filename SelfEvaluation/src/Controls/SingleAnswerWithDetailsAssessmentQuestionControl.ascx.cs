/*
 * Renders one assessment question whose text holds a "{0}" slot where a drop-down answer goes,
 * plus a free-text details box, in either edit or view form. The host sets Question, Mode and, if
 * there is one, Answer before OnInit runs, because OnInit reads all three to build and prefill the
 * controls. The stored answer is a JSON array of two strings, choice then details, which the
 * Answer getter rebuilds from the live controls. ValidateAssessmentAnswer handles a server-side
 * validation event that demands details for one particular choice.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Helpers;
using StringExtensions = SelfEvaluation.Helpers.StringExtensions;

namespace SelfEvaluation.Controls
{
    public partial class SingleAnswerWithDetailsAssessmentQuestionControl : System.Web.UI.UserControl, IAssessmentQuestionControl
    {
        public QuestionMode Mode { get; set; }
        private string _answer;

        public SingleAnswerWithDetailsAssessmentQuestion Question { get; set; }

        /// <summary>
        /// The getter ignores the stored value and reports the current controls, e.g. choice
        /// "agree" with empty details gives ["agree",""]; the setter only feeds the prefill in
        /// OnInit.
        /// </summary>
        public string Answer
        {
            get { return JsonConvert.SerializeObject(new List<string> { this.ddlEditModeAnswers.SelectedValue, this.tbEditModeDetails.Text }); }
            set { _answer = value; }
        }

        protected override void OnInit(System.EventArgs e)
        {
            // Splits on the literal "{0}": "I {0} with this" gives "I " and " with this", while
            // text without the slot leaves the after-part empty.
            var contentParts = this.Question.QuestionText.Split(new[] {"{0}"}, System.StringSplitOptions.None);
            // With no stored answer the list is empty, so nothing is preselected or shown.
            var responseValues = _answer != null ? JsonConvert.DeserializeObject<List<string>>(_answer) : new List<string>();
            
            if (this.Mode == QuestionMode.Edit)
            {
                this.ltrEditModeQuestionBefore.Text = contentParts[0];
                this.ltrEditModeQuestionAfter.Text = contentParts.Length > 1 ? contentParts[1] : string.Empty;

                foreach (var choice in this.Question.Choices)
                {
                    this.ddlEditModeAnswers.Items.Add(new ListItem(choice, choice));
                }

                if (responseValues.Count >= 1)
                {
                    this.ddlEditModeAnswers.SelectedValue = responseValues[0];
                }

                if (responseValues.Count >= 2)
                {
                    this.tbEditModeDetails.Text = responseValues[1];
                }

                this.phViewMode.Visible = false;
            }
            else
            {
                this.ltrViewModeQuestionBefore.Text = contentParts[0];
                this.ltrViewModeQuestionAfter.Text = contentParts.Length > 1 ? contentParts[1] : string.Empty;

                if (responseValues.Count >= 1)
                {
                    this.ltrViewModeAnswers.Text = responseValues[0];
                }

                if (responseValues.Count >= 2 && !string.IsNullOrEmpty(responseValues[1]))
                {
                    this.ltrViewModeDetails.Text = responseValues[1];
                        this.pnlViewModeDetails.Visible = true;
                }
                else
                {
                    this.pnlViewModeDetails.Visible = false;
                }

                this.phEditMode.Visible = false;
            }
        }

        protected void ValidateAssessmentAnswer(object source, ServerValidateEventArgs args)
        {
            // Details are required only for the exact value "do not agree"; any other choice
            // passes even with an empty box.
            if (this.ddlEditModeAnswers.SelectedValue == "do not agree" && this.tbEditModeDetails.Text.IsNullOrEmpty())
            {
                args.IsValid = false;
            }
            else
            {
                args.IsValid = true;
            }
        }
    }
}
