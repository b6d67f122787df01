/*
 * Builds the assessment section of a response page by loading assessments through the assessments
 * plugin and rendering each one's questions as child user controls. The section has three panels:
 * the viewer's own assessment, assessments from others, and an all-assessments panel used only in
 * print mode. A print query parameter chooses between the view and print paths at Init. In both
 * paths, and in Save, the viewer's own assessment is found the same way: through the first
 * workflow step of the response whose step user is one of the viewer's aliases. Save later reads
 * the edited answers back from the controls that view mode created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Plugins;

namespace SelfEvaluation.Controls
{
    public class AssessmentsPanel : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Panel pnlYourAssessment;
        protected System.Web.UI.WebControls.PlaceHolder phYourAssessment;
        protected System.Web.UI.WebControls.Panel pnlAssessmentsFromOthers;
        protected System.Web.UI.WebControls.PlaceHolder phAssessmentsFromOthers;
        protected System.Web.UI.WebControls.Panel pnlAllAssessments;
        protected System.Web.UI.WebControls.PlaceHolder phAllAssessments;

        /// <summary>
        /// The viewing user; its Aliases are compared with workflow step users to find which
        /// assessment belongs to it. User, Response and both flags must be set before Init, because
        /// OnInit reads all of them.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// The response being assessed; its User Id and ResponseType select the workflow steps that
        /// are searched.
        /// </summary>
        public Response Response { get; set; }

        /// <summary>
        /// When true, the viewer's own assessment is rendered with editable question controls,
        /// which Save then reads.
        /// </summary>
        public bool CanAssess { get; set; }

        /// <summary>
        /// When true, assessments from others are listed read-only, and without CanAssess the
        /// viewer's own assessment is shown read-only too.
        /// </summary>
        public bool CanViewAssessments { get; set; }

        public AssessmentsPanel()
        {
            CanAssess = false;
        }

        protected override void OnInit(EventArgs e)
        {
            // Only the exact value "print" selects print mode; a missing or different mode value
            // falls back to view mode.
            if (Request.QueryString["mode"] != null && Request.QueryString["mode"] == "print")
            {
                InitInPrintMode();
            }
            else
            {
                InitInViewMode();
            }
        }

        /// <summary>
        /// Chooses what goes into each panel from CanAssess and CanViewAssessments, and always
        /// hides the all-assessments panel.
        /// </summary>
        private void InitInViewMode()
        {
            IAssessmentsPlugin assessmentsPlugin = PluginLoader.GetAssessmentsPlugin();
            List<Assessment> visibleAssessments = assessmentsPlugin.GetAssessmentsVisibleByUser(Response, User);

            Assessment usersAssessment = null;

            WorkflowStepRepository workflowStepRepository = new WorkflowStepRepository();

            var responseSteps = workflowStepRepository.GetWorkflowStepsForResponse(Response.User.Id, Response.ResponseType);
            // Takes the first step in the returned order whose StepUser Id equals any alias Id;
            // for example, aliases 4 and 9 with steps for users 2, 9, 4 pick the step for user 9.
            var step = responseSteps.FirstOrDefault(x => User.Aliases.Count(y => y.Id == x.StepUser.Id) > 0);

            if (step != null)
            {
                // The assessment is looked up for the step's user rather than for User itself, so
                // an alias identity can own it.
                usersAssessment = assessmentsPlugin.GetAssessmentOfResponseFromUser(Response, step.StepUser);
            }

            // With CanAssess but no matching step, nothing is added to phYourAssessment and that
            // panel keeps whatever visibility the markup gives it.
            if (CanAssess && usersAssessment != null)
            {
                LoadQuestionControlsFromAssessment(usersAssessment, QuestionMode.Edit, phYourAssessment);
            }

            if (CanViewAssessments)
            {
                // Removes the viewer's own assessment by Id so it is not shown twice; when the
                // viewer has none, every visible assessment is kept.
                List<Assessment> assessmentsToDisplay = visibleAssessments.FindAll(
                    assessment => usersAssessment == null || assessment.Id != usersAssessment.Id);

                if (assessmentsToDisplay.Count > 0)
                {
                    pnlAssessmentsFromOthers.Visible = true;
                    foreach (Assessment assessment in assessmentsToDisplay)
                    {
                        System.Web.UI.WebControls.Literal ltrNameDate = new System.Web.UI.WebControls.Literal();
                        // Opens two wrapper divs around each assessment; the literal added after
                        // its questions closes both.
                        ltrNameDate.Text = "<div class=\"assessmentBox\"><div class=\"assessmentBoxIn\">";
                        phAssessmentsFromOthers.Controls.Add(ltrNameDate);

                        System.Web.UI.WebControls.Literal ltrNameDate2 = new System.Web.UI.WebControls.Literal();
                        // The display name is HTML-encoded because a Literal writes its text
                        // unescaped; the time uses a 12-hour clock with an AM/PM marker and relies
                        // on ModifiedOn having a value, which Save always sets.
                        ltrNameDate2.Text = string.Format("<div class=\"heading\">{0} - {1}</div>",
                                                   System.Web.HttpUtility.HtmlEncode(assessment.User.DisplayName),
                                                   assessment.ModifiedOn.Value.ToString("MM/dd/yyyy hh:mm tt"));
                        phAssessmentsFromOthers.Controls.Add(ltrNameDate2);

                        LoadQuestionControlsFromAssessment(assessment, QuestionMode.View, phAssessmentsFromOthers);

                        System.Web.UI.WebControls.Literal ltr2 = new System.Web.UI.WebControls.Literal();
                        ltr2.Text = "</div></div>";
                        phAssessmentsFromOthers.Controls.Add(ltr2);
                    }
                }
                else
                {
                    pnlAssessmentsFromOthers.Visible = false;
                }

                // Viewer may see assessments but not edit: its own assessment, if any, is shown
                // read-only in its panel, otherwise that panel is hidden.
                if (!CanAssess)
                {
                    if (usersAssessment == null)
                    {
                        pnlYourAssessment.Visible = false;
                    }
                    else
                    {
                        LoadQuestionControlsFromAssessment(usersAssessment, QuestionMode.View, phYourAssessment);
                    }
                }
            }
            else
            {
                // Without view rights, only the editable own-assessment panel may stay visible,
                // and only when CanAssess is true.
                pnlAssessmentsFromOthers.Visible = false;
                if (!CanAssess)
                {
                    pnlYourAssessment.Visible = false;
                }
            }

            pnlAllAssessments.Visible = false;
        }

        /// <summary>
        /// Print mode lists every assessment visible to the user, the viewer's own included,
        /// read-only in one panel and hides the other two.
        /// </summary>
        private void InitInPrintMode()
        {
            IAssessmentsPlugin assessmentsPlugin = PluginLoader.GetAssessmentsPlugin();
            List<Assessment> visibleAssessments = assessmentsPlugin.GetAssessmentsVisibleByUser(Response, User);

            Assessment usersAssessment = null;

            WorkflowStepRepository workflowStepRepository = new WorkflowStepRepository();

            var responseSteps = workflowStepRepository.GetWorkflowStepsForResponse(Response.User.Id, Response.ResponseType);
            var step = responseSteps.FirstOrDefault(x => User.Aliases.Count(y => y.Id == x.StepUser.Id) > 0);

            if (step != null)
            {
                usersAssessment = assessmentsPlugin.GetAssessmentOfResponseFromUser(Response, step.StepUser);
            }

            foreach (Assessment assessment in visibleAssessments)
            {
                System.Web.UI.WebControls.Literal ltrNameDate = new System.Web.UI.WebControls.Literal();
                ltrNameDate.Text = "<div class=\"assessmentBox\"><div class=\"assessmentBoxIn\">";
                phAllAssessments.Controls.Add(ltrNameDate);

                System.Web.UI.WebControls.Literal ltrNameDate2 = new System.Web.UI.WebControls.Literal();
                ltrNameDate2.Text = string.Format("<div class=\"heading\">{0} - {1}</div>",
                                           System.Web.HttpUtility.HtmlEncode(assessment.User.DisplayName),
                                           assessment.ModifiedOn.Value.ToString("MM/dd/yyyy hh:mm tt"));
                phAllAssessments.Controls.Add(ltrNameDate2);

                LoadQuestionControlsFromAssessment(assessment, QuestionMode.View, phAllAssessments);

                System.Web.UI.WebControls.Literal ltr2 = new System.Web.UI.WebControls.Literal();
                ltr2.Text = "</div></div>";
                phAllAssessments.Controls.Add(ltr2);
            }

            pnlYourAssessment.Visible = false;
            pnlAssessmentsFromOthers.Visible = false;
            // The all-assessments panel is hidden when nothing is visible, so no empty section
            // prints.
            if (visibleAssessments.Count > 0)
            {
                pnlAllAssessments.Visible = true;
            }
            else
            {
                pnlAllAssessments.Visible = false;
            }
        }

        /// <summary>
        /// Stores the answers from the editable question controls into the viewer's assessment and
        /// persists it. It assumes InitInViewMode ran with CanAssess true on this request, because
        /// only that path creates controls with the IDs looked up here.
        /// </summary>
        public void Save()
        {
            IAssessmentsPlugin assessmentsPlugin = PluginLoader.GetAssessmentsPlugin();

            Assessment usersAssessment = null;

            WorkflowStepRepository workflowStepRepository = new WorkflowStepRepository();

            var responseSteps = workflowStepRepository.GetWorkflowStepsForResponse(Response.User.Id, Response.ResponseType);
            // Same alias-based step lookup as the Init paths; with no matching step nothing is
            // saved.
            var step = responseSteps.FirstOrDefault(x => User.Aliases.Count(y => y.Id == x.StepUser.Id) > 0);

            if (step != null)
            {
                usersAssessment = assessmentsPlugin.GetAssessmentOfResponseFromUser(Response, step.StepUser);

                // Only questions that exist on the assessment are read back; answers to null
                // questions are left untouched.
                if (usersAssessment.Question01 != null)
                {
                    // FindControl works because edit-mode controls were given the keys question01
                    // to question03 as IDs in LoadQuestionControlsFromAssessment.
                    IAssessmentQuestionControl question01Control = (IAssessmentQuestionControl)phYourAssessment.FindControl("question01");
                    usersAssessment.AnswerToQuestion01 = question01Control.Answer;
                }
                if (usersAssessment.Question02 != null)
                {
                    IAssessmentQuestionControl question02Control = (IAssessmentQuestionControl)phYourAssessment.FindControl("question02");
                    usersAssessment.AnswerToQuestion02 = question02Control.Answer;
                }
                if (usersAssessment.Question03 != null)
                {
                    IAssessmentQuestionControl question03Control = (IAssessmentQuestionControl)phYourAssessment.FindControl("question03");
                    usersAssessment.AnswerToQuestion03 = question03Control.Answer;
                }

                // An Id of 0 marks an assessment not yet stored, so CreatedOn is set only on first
                // save, while ModifiedOn is refreshed on every save.
                if (usersAssessment.Id == 0)
                {
                    usersAssessment.CreatedOn = DateTime.Now;
                }
                usersAssessment.ModifiedOn = DateTime.Now;

                // The save becomes durable only through Commit inside the unit of work.
                using (UnitOfWork uw = UnitOfWork.Start())
                {
                    AssessmentRepository repository = new AssessmentRepository();
                    repository.Save(usersAssessment);
                    uw.Commit();
                }
            }
        }

        /// <summary>
        /// Loads all of the question controls for the fields  with values for the specified assessment
        /// </summary>
        private void LoadQuestionControlsFromAssessment(Assessment assessment, QuestionMode mode, System.Web.UI.Control parentControl)
        {
            // Each assessment's questions are wrapped in an ordered list whose class differs
            // between edit and view mode.
            System.Web.UI.WebControls.Literal ltrBulletedListBefore = new System.Web.UI.WebControls.Literal();
            if (mode == QuestionMode.Edit)
            {
                ltrBulletedListBefore.Text = "<ol class=\"assessmentEdit\">";
            }
            else
            {
                ltrBulletedListBefore.Text = "<ol class=\"assessmentView\">";
            }
            parentControl.Controls.Add(ltrBulletedListBefore);

            // Questions and answers are keyed by the same strings that become control IDs in edit
            // mode and that Save looks up.
            Dictionary<string, IAssessmentQuestion> questions = new Dictionary<string, IAssessmentQuestion>();
            questions.Add("question01", assessment.Question01);
            questions.Add("question02", assessment.Question02);
            questions.Add("question03", assessment.Question03);

            Dictionary<string, string> answers = new Dictionary<string, string>();
            answers.Add("question01", assessment.AnswerToQuestion01);
            answers.Add("question02", assessment.AnswerToQuestion02);
            answers.Add("question03", assessment.AnswerToQuestion03);

            foreach (string key in questions.Keys)
            {
                IAssessmentQuestion question = questions[key];
                string answer = answers[key];

                // Picks the user control by the question's runtime type; null questions and types
                // matching none of the three branches add nothing.
                if (question != null && question is SingleAnswerAssessmentQuestion)
                {
                    SingleAnswerAssessmentQuestionControl singleQuestion = (SingleAnswerAssessmentQuestionControl)this.LoadControl("~/Controls/SingleAnswerAssessmentQuestionControl.ascx");
                    if (mode == QuestionMode.Edit)
                    {
                        // IDs are assigned only in edit mode, so the read-only copies of several
                        // assessments added to one placeholder do not share the IDs question01 to
                        // question03.
                        singleQuestion.ID = key;
                    }
                    singleQuestion.Question = (SingleAnswerAssessmentQuestion)question;
                    singleQuestion.Answer = answer;
                    singleQuestion.Mode = mode;
                    // Question, Answer and Mode are set before the add because the parent is
                    // already initialized here, so adding the control runs its OnInit at once, and
                    // that OnInit reads all three.
                    parentControl.Controls.Add(singleQuestion);
                }
                else if (question != null && question is SingleAnswerWithDetailsAssessmentQuestion)
                {
                    SingleAnswerWithDetailsAssessmentQuestionControl singleWithDetailsQuestion = (SingleAnswerWithDetailsAssessmentQuestionControl)this.LoadControl("~/Controls/SingleAnswerWithDetailsAssessmentQuestionControl.ascx");
                    if (mode == QuestionMode.Edit)
                    {
                        singleWithDetailsQuestion.ID = key;
                    }
                    singleWithDetailsQuestion.Question = (SingleAnswerWithDetailsAssessmentQuestion)question;
                    singleWithDetailsQuestion.Answer = answer;
                    singleWithDetailsQuestion.Mode = mode;
                    parentControl.Controls.Add(singleWithDetailsQuestion);
                }
                else if (question != null && question is FreeTextAssessmentQuestion)
                {
                    FreeTextAssessmentQuestionControl freeTextQuestion = (FreeTextAssessmentQuestionControl)this.LoadControl("~/Controls/FreeTextAssessmentQuestionControl.ascx");
                    if (mode == QuestionMode.Edit)
                    {
                        freeTextQuestion.ID = key;
                    }
                    freeTextQuestion.Question = (FreeTextAssessmentQuestion)question;
                    freeTextQuestion.Answer = answer;
                    freeTextQuestion.Mode = mode;
                    parentControl.Controls.Add(freeTextQuestion);
                }
            }

            System.Web.UI.WebControls.Literal ltrBulletedListAfter = new System.Web.UI.WebControls.Literal();
            ltrBulletedListAfter.Text = "</ol>";
            parentControl.Controls.Add(ltrBulletedListAfter);
        }
    }
}
