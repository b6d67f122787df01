/*
 * Shows and records the comments on one evaluation response in one direction. The host sets
 * Response, CurrentUser, Direction and the permission flags before Page_Load runs. Page_Load loads
 * the workflow steps for the response owner and type, keeps only comments whose author's step
 * position fits the viewer's position for the direction, and binds them newest first. Save stores
 * the text box contents as a new comment inside a unit of work, using the same workflow steps to
 * pick the author.
 */
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation.Controls
{
    public partial class Comments : UserControl
    {
        #region Properties

        public Response Response { get; set; }

        public User CurrentUser { get; set; }

        public CommentDirection Direction { get; set; }

        public bool CanComment { get; set; }

        public bool CanViewComments { get; set; }

        /// <summary>
        /// True only when the text box holds non-whitespace text, so input of only spaces counts as
        /// nothing to save.
        /// </summary>
        public bool HasUnsavedComment
        {
            get
            {
                return !String.IsNullOrEmpty(tbCommentText.Text.Trim());
            }
        }

        public String Title
        {
            get
            {
                // Any direction other than Down or Up gives an empty title.
                if (Direction == CommentDirection.Down)
                    return "Comments for Faculty Member";
                else if (Direction == CommentDirection.Up)
                    return "Comments for Chief";

                return String.Empty;
            }
        }

        #endregion

        public Comments()
        {
            CanComment = false;
        }

        #region Events

        /// <summary>
        /// Without a Response or view permission the whole control is hidden and nothing is
        /// queried.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Response != null && CanViewComments)
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var responseWorkflow = workflowStepRepository.GetWorkflowStepsForResponse(Response.User.Id, Response.ResponseType);
                var commentRepository = new CommentRepository();
                var comments = commentRepository.CommentsForResponse(Response.Id, Direction);
                var commentsFromChiefs = new List<Comment>();

                foreach (Comment comment in comments)
                {
                    // The step of the comment's author; if the author has no step in this workflow
                    // it stays null and the comment is never shown.
                    var commentWorkflow = responseWorkflow.FirstOrDefault(x => x.StepUser.Id == comment.User.Id);

                    WorkflowStep usersWorkflow = null;

                    // A Faculty Administrator is matched through their aliases; the loop keeps
                    // overwriting, so the last alias that holds a step wins.
                    if (CurrentUser.UserType == "Faculty Administrator")
                    {
                        foreach (User _alias in CurrentUser.Aliases)
                        {
                            var ws = responseWorkflow.FirstOrDefault(x => x.StepUser.Id == _alias.Id);
                            if (ws != null)
                                usersWorkflow = ws;
                        }
                    }
                    else
                    {
                        usersWorkflow = responseWorkflow.FirstOrDefault(x => x.StepUser.Id == CurrentUser.Id);
                    }
                    // Down: a viewer at position 2 sees comments by authors at positions 2 and
                    // later. Up: the same viewer sees comments by authors at positions 1 and 2. A
                    // viewer with no step sees nothing.
                    if (Direction == CommentDirection.Down)
                    {
                        if (usersWorkflow != null && (commentWorkflow != null && usersWorkflow.Position <= commentWorkflow.Position))
                        {
                            commentsFromChiefs.Add(comment);
                        }
                    }
                    else if (Direction == CommentDirection.Up)
                    {
                        if (usersWorkflow != null && (commentWorkflow != null && usersWorkflow.Position >= commentWorkflow.Position))
                        {
                            commentsFromChiefs.Add(comment);
                        }
                    }
                }

                hfResponseId.Value = Response.Id.ToString();
                rptComments.DataSource = commentsFromChiefs.OrderByDescending(x => x.CreatedOn);
                rptComments.DataBind();

                // The input area appears only when CanComment is set, which the constructor leaves
                // false.
                if (CanComment)
                    phCommentInput.Visible = true;
                else
                    phCommentInput.Visible = false;
            }
            else
            {
                this.Visible = false;
            }
        }

        #endregion

        /// <summary>
        /// Picks the author first: for a Faculty Administrator, the alias that owns the step at the
        /// response's current workflow position, else the last alias with any step; otherwise
        /// CurrentUser itself.
        /// </summary>
        public void Save()
        {
            var workflowStepRepository = new WorkflowStepRepository();
            var responseWorkflow = workflowStepRepository.GetWorkflowStepsForResponse(Response.User.Id, Response.ResponseType);

            User userWhoCreated = null;

            if (CurrentUser.UserType == "Faculty Administrator")
            {
                var responseStep = responseWorkflow.FirstOrDefault(x => x.Position == Response.WorkflowPosition);

                if (responseStep != null)
                    userWhoCreated = CurrentUser.Aliases.FirstOrDefault(x => x.Id == responseStep.StepUser.Id);

                if (userWhoCreated == null)
                {
                    foreach (User alias in CurrentUser.Aliases)
                    {
                        var ws = responseWorkflow.FirstOrDefault(x => x.StepUser.Id == alias.Id);
                        if (ws != null)
                            userWhoCreated = alias;
                    }
                }
            }
            else
            {
                userWhoCreated = CurrentUser;
            }

            using (var unitOfWork = Domain.UnitOfWork.Start())
            {
                var commentRepository = new CommentRepository();
                var comment = new Comment();
                comment.User = userWhoCreated;
                comment.Response = Response;
                comment.Direction = Direction;
                // CreatedOn and ModifiedOn get the same local time, so a new comment reads as
                // never edited; the display order sorts on CreatedOn.
                comment.CreatedOn = DateTime.Now;
                comment.ModifiedOn = comment.CreatedOn;
                comment.Text = tbCommentText.Text;

                commentRepository.Save(comment);

                // The comment is stored only when this commit runs before the unit of work is
                // disposed.
                unitOfWork.Commit();
            }
        }

        /// <summary>
        /// The bound value goes through its string form and is shown as month/day/year with a
        /// 12-hour clock and AM/PM.
        /// </summary>
        protected string FormatDate(Object dateToFormat)
        {
            return dateToFormat.ToString().ToNullableDateTime().Value.ToString("MM/dd/yyyy hh:mm tt");
        }
    }
}
