/*
 * Handles a request to add a comment to a response, reading the response and the comment as JSON
 * request parameters. It first decides which user the comment is recorded under. A Faculty
 * Administrator comments through one of their aliases that holds a step in the response's
 * workflow, and anyone else comments as themselves. It then saves a new Comment and a matching
 * first CommentRevision in one unit of work, and returns the revision serialised as a CommentDto.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Dto;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.HttpActions
{
    public class CreateComment : IHttpAction
    {
        public string Execute(NameValueCollection requestParams)
        {
            User loginUser = UserSession.Current.LoginUser;
            ResponseDto responseDto = JsonHelper.Deserialize<ResponseDto>(requestParams["response"]);
            CommentDto commentDto = JsonHelper.Deserialize<CommentDto>(requestParams["comment"]);
            ResponseRepository responseRepository = new ResponseRepository();
            Response response = responseRepository.GetById(responseDto.Id);

            WorkflowStepRepository workflowStepRepository = new WorkflowStepRepository();
            // These are the steps of the response owner's workflow for this response type, used to
            // match aliases to workflow positions.
            List<WorkflowStep> responseSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType); 

            User commentUser = null;

            if (loginUser.UserType == "Faculty Administrator")
            {
                // The preferred alias is the one assigned to the step at the response's current
                // workflow position.
                WorkflowStep responseStep = responseSteps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
                commentUser = loginUser.Aliases.FirstOrDefault(x => x.Id == responseStep.StepUser.Id);
                if (commentUser == null)
                {
                    // As a fallback, every alias is checked for any step in this workflow. The
                    // loop does not stop at a match, so when several aliases hold steps the last
                    // one in Aliases wins. Example: aliases [A, B] that both hold steps give B. If
                    // no alias holds a step, commentUser stays null.
                    foreach (User alias in loginUser.Aliases)
                    {
                        WorkflowStep userStep = responseSteps.FirstOrDefault(x => x.StepUser.Id == alias.Id);
                        if (userStep != null)
                            commentUser = alias;
                    }
                }
            }
            else
            {
               
                commentUser = loginUser;
            }

            Comment comment = null;
            CommentRevision revision = null;

            using (UnitOfWork unitOfWork = UnitOfWork.Start())
            {
                CommentRepository commentRepository = new CommentRepository();
                comment = new Comment();
                comment.Response = response;
                comment.User = commentUser;
                comment.Status = commentDto.Status;
                comment.Direction = commentDto.Direction;
                comment.Text = commentDto.Text;
                comment.VisibleToFacultyMember = commentDto.VisibleToFacultyMember;
                // One timestamp serves as the creation time, the modification time and the
                // revision timestamp, so the first revision lines up exactly with the comment.
                comment.CreatedOn = DateTime.Now;
                comment.ModifiedOn = comment.CreatedOn;
                commentRepository.Save(comment);
                CommentRevisionRepository commentRevisionRepository = new CommentRevisionRepository();
                revision = new CommentRevision();
                revision.Comment = comment;
                revision.Response = comment.Response;
                revision.User = comment.User;
                revision.Status = comment.Status;
                revision.Direction = comment.Direction;
                revision.Text = commentDto.Text;
                revision.VisibleToFacultyMember = commentDto.VisibleToFacultyMember;
                revision.Timestamp = comment.CreatedOn;
                commentRevisionRepository.Save(revision);
                unitOfWork.Commit();
            }

            // The reply is built from the revision just saved, not from the Comment object.
            CommentDto commentDto1 = new CommentDto(revision);
            return JsonHelper.Serialize(commentDto1);
        }
    }
}
