/*
 * Creates or edits a comment on a response and returns the saved comment as JSON. It reads
 * response and comment DTOs from the request, loads the response and its workflow steps, and
 * decides who the comment is credited to. It then saves inside a unit of work. A Faculty
 * Administrator is credited as one of their aliases when that alias holds a step in the response's
 * workflow. Otherwise the logged-in user is credited.
 */
using System;
using System.Collections.Specialized;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Dto;
using System.Linq;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.HttpActions
{
	public class SaveComment : IHttpAction
	{
		public string Execute(NameValueCollection requestParams)
		{
			User user = UserSession.Current.LoginUser;
			ResponseDto responseDto = JsonHelper.Deserialize<ResponseDto>(requestParams["response"]);
			CommentDto commentDto = JsonHelper.Deserialize<CommentDto>(requestParams["comment"]);

			ResponseRepository responseRepo = new ResponseRepository();
			Response response = responseRepo.GetById(responseDto.Id);

			WorkflowStepRepository workflowRepo = new WorkflowStepRepository();
			var responseWorkflow = workflowRepo.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);

			User commenter = null;
			if (user.UserType == "Faculty Administrator")
			{
				// The step at the response's current workflow position is tried first, so the
				// alias acting at that step is preferred.
				var responseStep = responseWorkflow.FirstOrDefault(x => x.Position == response.WorkflowPosition);

				if (responseStep != null)
					commenter = user.Aliases.FirstOrDefault(x => x.Id == responseStep.StepUser.Id);
				if (commenter == null)
				{
					// The loop has no break, so the last matching alias wins. For example, if
					// aliases A and then B both hold steps, B is used.
					foreach (var alias in user.Aliases)
					{
						var check = responseWorkflow.FirstOrDefault(x => x.StepUser.Id == alias.Id);
						if (check != null)
							commenter = alias;
					}
				}
				if (commenter == null)
					commenter = user;
			}
			else
			{
				commenter = user;
			}

			Comment comment = null;
			using (var unitOfWork = UnitOfWork.Start())
			{
				var commentRepo = new CommentRepository();
				// An Id of 0 means a new comment. Author, response and Direction are set only on
				// creation.
				if (commentDto.Id == 0)
				{
					comment = new Comment();
					comment.User = commenter;
					comment.Response = response;
					comment.Direction = commentDto.Direction;

					comment.CreatedOn = DateTime.Now;
					comment.ModifiedOn = DateTime.Now;
				}
				else
				{
					comment = commentRepo.GetById(commentDto.Id);
					// Only the logged-in user or one of their aliases may edit a comment, and a
					// comment with no author cannot be edited. Otherwise the stored comment is
					// returned without changes.
					if (comment.User == null || (comment.User.Id != user.Id && (user.Aliases == null || !user.Aliases.Any(x => x.Id == comment.User.Id))))
						return JsonHelper.Serialize(new CommentDto(comment));
					comment.ModifiedOn = DateTime.Now;
				}

				// The text is overwritten on both create and edit.
				comment.Text = commentDto.Text;

				commentRepo.Save(comment);
				unitOfWork.Commit();
			}

			return JsonHelper.Serialize(new CommentDto(comment));
		}
	}
}
