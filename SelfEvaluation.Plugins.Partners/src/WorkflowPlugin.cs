/*
 * Moves a Response through the WorkflowSteps loaded for the response owner's id and response type,
 * and builds the captions and pick lists that the workflow forms show. Each state-changing
 * operation opens a unit of work, looks up a target step, records a WorkflowAction made by
 * BuildWorkflowAction, updates the response's WorkflowPosition, WorkflowTask and sometimes Status,
 * saves the response and commits. Recall, Reopen and the two jump operations change nothing when
 * no matching step is found. MoveToNextStep always commits, and marks the response completed when
 * no later eligible step exists. In most operations the task becomes "Revise" when the step
 * belongs to the response owner and "Review" otherwise. Returning a response to its owner also
 * emails faculty administrators chosen from the owner's subdivision or division.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Reflection;
using System.Web;

using SelfEvaluation.Configuration;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Partners
{
    /// <summary>
	/// Implements a custom workflow
	/// </summary>
    public class WorkflowPlugin : IWorkflowPlugin
    {
        /// <summary>
        /// Recalls the specified response to the specified steps position
        /// </summary>
        public void Recall(Response response, User user)
        {
            // All saves share this unit of work, and Commit is reached only when the recall is
            // allowed; otherwise the block ends without committing anything.
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();

                // Steps are keyed by the response owner and response type, not by the acting user,
                // so every caller sees the same step list for a given response.
                var workflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                // The step at the response's current position; it stays null when WorkflowPosition
                // is null, because a nullable comparison with null is false.
                var responseStep = workflowSteps.FirstOrDefault(x => x.Position == response.WorkflowPosition);

                var workflowStep = default(WorkflowStep);
                // A Faculty Administrator matches the first step whose user is one of the
                // administrator's aliases; any other user matches only a step assigned to them
                // directly.
                if (user.UserType == "Faculty Administrator")
                    workflowStep = workflowSteps.FirstOrDefault(x => user.Aliases.Exists(y => y.Id == x.StepUser.Id));
                else
                    workflowStep = workflowSteps.FirstOrDefault(x => x.StepUser.Id == user.Id);

                // Recall is allowed only from the step directly before the current one. For
                // example, with the response at position 3, a user at position 2 may recall it,
                // but a user at position 1 may not.
                if (workflowStep != null && responseStep != null && workflowStep.Position == responseStep.Position - 1)
                {
                    // The recalling user is recorded as both the acting user and the target user.
                    var workflowAction = BuildWorkflowAction(response, user, user, "Recall Response");
                    workflowActionRepository.Save(workflowAction);

                    response.WorkflowPosition = workflowStep.Position;
                    response.WorkflowTask = "Review";

                    // When the owner recalls their own response, the task becomes revising rather
                    // than reviewing.
                    if (user.Id == response.User.Id)
                        response.WorkflowTask = "Revise";

                    responseRepository.Save(response);
                    unitOfWork.Commit();
                }
            }
        }

        /// <summary>
        /// Reopens the specified response to the last workflow step
        /// </summary>
        public void Reopen(Response response, User user)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();

                var workflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                // The last step in the repository's order is the reopen target, whatever the
                // response's current position; with no steps, the response is left unchanged.
                var targetStep = workflowSteps.LastOrDefault();

                // if there is a workflow step
                if (targetStep != null)
                {
                    // build workflow action
                    var workflowAction = BuildWorkflowAction(response, user, targetStep.StepUser, "Reopen");
                    workflowActionRepository.Save(workflowAction);

                    // save response
                    response.Status = "In Progress";
                    // Together with the status reset, this undoes the completion that
                    // MoveToNextStep performs when it clears the position and task.
                    response.WorkflowPosition = targetStep.Position;
                    response.WorkflowTask = "Review";

                    // When the last step belongs to the response owner, the owner gets the
                    // response back for revision.
                    if (response.User.Id == targetStep.StepUser.Id)
                        response.WorkflowTask = "Revise";

                    responseRepository.Save(response);
                    unitOfWork.Commit();
                }
            }
        }

        /// <summary>
        /// Moves the specified response to the step of the specified user
        /// </summary>
        public void MoveToStep(Response response, User fromUser, User toUser)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();

                var workflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                var responseStep = workflowSteps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
                // The target is the first step assigned directly to toUser. This lookup has no
                // alias matching and no ExcludeFromWorkflow check, so it can jump forward or back
                // to any step.
                var workflowStep = workflowSteps.FirstOrDefault(x => x.StepUser.Id == toUser.Id);

                if (workflowStep != null)
                {
                    // fromUser is logged as the actor and toUser as the target of the jump.
                    var workflowAction = BuildWorkflowAction(response, fromUser, toUser, "Skip To Workflow Step");
                    workflowActionRepository.Save(workflowAction);

                    response.WorkflowPosition = workflowStep.Position;
                    response.WorkflowTask = "Review";

                    if (response.User.Id == toUser.Id)
                        response.WorkflowTask = "Revise";

                    responseRepository.Save(response);
                    unitOfWork.Commit();
                }
            }
        }

        /// <summary>
        /// Moves the specified resopnse to the next step
        /// </summary>
        public void MoveToNextStep(Response response, User user)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();
                var commentRepository = new CommentRepository();
                var commentRevisionRepository = new CommentRevisionRepository();

                var workflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                var responseStep = workflowSteps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
                // The next step is the first later step whose user is not excluded. For example,
                // at position 2 with step 3 excluded and step 4 not excluded, the response goes to
                // 4. If WorkflowPosition is null, no step matches and the response is completed
                // below.
                var nextStep = workflowSteps.FirstOrDefault(x => x.Position > response.WorkflowPosition && x.StepUser.ExcludeFromWorkflow == false);

                // get the faculty comment that has not been responsed to
                var comments = commentRepository.CommentsForResponse(response.Id, CommentDirection.FacultyToSupervisor);
                // Only a faculty-to-supervisor comment written by the current step's user is
                // considered; with no current step there is no comment to finish.
                var comment = responseStep == null ? null : comments.FirstOrDefault(x => x.User.Id == responseStep.StepUser.Id);

                // if there is a comment and not reponse to it
                if (comment != null && comment.Revisions.FirstOrDefault().Status == CommentStatus.Pending)
                {
                    // update comment
                    comment.Status = CommentStatus.Completed;
                    // The pending first revision's text becomes the comment's final text, and the
                    // comment is marked Completed before it is saved.
                    comment.Text = comment.Revisions.FirstOrDefault().Text;
                    comment.ModifiedOn = DateTime.Now;

                    commentRepository.Save(comment);

                    // create comment revision
                    var commentRevision = new CommentRevision();
                    // The new revision copies the completed comment, including its ModifiedOn as
                    // the timestamp, so the revision history records the completion.
                    commentRevision.Comment = comment;
                    commentRevision.Response = comment.Response;
                    commentRevision.User = comment.User;
                    commentRevision.Status = comment.Status;
                    commentRevision.Direction = comment.Direction;
                    commentRevision.Text = comment.Text;
                    commentRevision.Timestamp = comment.ModifiedOn;

                    commentRevisionRepository.Save(commentRevision);
                }

                // by defult it submits to next step
                var workflowAction = default(WorkflowAction);
                // The caption depends only on who acts: the owner "submits" and anyone else
                // "approves", whether or not a next step exists.
                var submitAction = (response.User.Id == user.Id) ? "Submit Response" : "Approve Response";

                if (nextStep == null)
                {
                    // With no next step, the action has no target user.
                    workflowAction = BuildWorkflowAction(response, user, null, submitAction);
                }
                else
                {
                    workflowAction = BuildWorkflowAction(response, user, nextStep.StepUser, submitAction);
                }

                // The action is saved before the response so that both are written in the same
                // commit.
                workflowActionRepository.Save(workflowAction);

                // there is no next step
                if (nextStep == null)
                {
                    // Completing clears the position and task; Reopen is the operation that puts
                    // them back.
                    response.Status = "Completed";
                    response.WorkflowPosition = null;
                    response.WorkflowTask = null;
                }
                else
                {
                    response.WorkflowPosition = nextStep.Position;
                    // Moving forward always sets "Review", even when the next step belongs to the
                    // response owner.
                    response.WorkflowTask = "Review";
                }

                responseRepository.Save(response);
                unitOfWork.Commit();
            }
        }

        /// <summary>
        /// Moves the specified response to the previous step
        /// </summary>
        public void MoveToPreviousStep(Response response, User fromUser, User toUser)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();

                var workflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                var responseStep = workflowSteps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
                var workflowStep = default(WorkflowStep);

                // The branch depends on the acting user's type. A Faculty Administrator actor
                // makes the first step whose user is among toUser's aliases the target; otherwise
                // the target is toUser's own step.
                if (fromUser.UserType == "Faculty Administrator")
                    workflowStep = workflowSteps.FirstOrDefault(x => toUser.Aliases.Exists(y => y.Id == x.StepUser.Id));
                else
                    workflowStep = workflowSteps.FirstOrDefault(x => x.StepUser.Id == toUser.Id);

                if (workflowStep != null)
                {
                    var workflowAction = BuildWorkflowAction(response, fromUser, toUser, "Return Response");
                    workflowActionRepository.Save(workflowAction);

                    response.WorkflowPosition = workflowStep.Position;
                    response.WorkflowTask = "Review";

                    // Only a return to the owner triggers the notification. The emails are sent
                    // inside the unit of work, before the response is saved and committed.
                    if (response.User.Id == toUser.Id)
                    {
                        response.WorkflowTask = "Revise";
                        NotifyNearestFacultyAdministratorOfReturn(response, toUser);
                    }

                    responseRepository.Save(response);
                    unitOfWork.Commit();
                }
            }
        }

        /// <summary>
        /// Gets the text to display for the next step form's buttons
        /// </summary>
        public string GetNextStepButtonText(Response response, User user)
        {
            // System and department administrators get fixed captions. Other users get a caption
            // built from the next eligible step's user: for example "Submit To Department Chair",
            // "Submit To Delegate" when that user is Faculty, or plain "Submit" when there is no
            // next user.
            if (user.UserType == "System Administrator")
                return "Skip To Selected";
            if (user.UserType == "Department Chair")
                return "Complete";

            var nextStepUser = GetNextStepUser(response, user);
            if (nextStepUser != null)
            {
                if (nextStepUser.UserType == "Faculty")
                    return $"Submit To Delegate";

                return $"Submit To {nextStepUser.UserType}";
            }

            return "Submit";
        }

        /// <summary>
        /// Gets the text to display for the previous step form's buttons
        /// </summary>
        public string GetPreviousStepButtonText(Response response, User user)
        {
            // The caption is constant because the user picks the target step from
            // GetPreviousStepUsers.
            return "Return To Selected";
        }

        /// <summary>
        /// Gets the available users that the response can be moved to
        /// </summary>
        public List<LookupListItem<User>> GetNextStepUsers(Response response, User user)
        {
            var workflowStepRepository = new WorkflowStepRepository();

            var workflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
            var responseStep = workflowSteps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
            // The steps after the current position are taken in repository order, without excluded
            // users. When WorkflowPosition is null, nothing matches and the list comes back empty
            // with no default.
            var workflowStepsAfter =  workflowSteps.Where(x => x.Position > response.WorkflowPosition && x.StepUser.ExcludeFromWorkflow == false).ToList();

            var lookupList = new List<LookupListItem<User>>();
            foreach (var workflowStep in workflowStepsAfter)
            {
                var listItem = new LookupListItem<User>();
                listItem.Text = workflowStep.StepUser.DisplayName;
                listItem.Value = workflowStep.StepUser;

                lookupList.Add(listItem);
            }

            // make the first item the default
            if (lookupList.Count > 0)
            {
                // The first entry, the nearest later step in ascending order, is preselected,
                // matching the step MoveToNextStep would choose.
                lookupList[0].IsDefault = true;
            }

            return lookupList;
        }

        /// <summary>
        /// Gets the available users that the response can be moved to
        /// </summary>
        public List<LookupListItem<User>> GetPreviousStepUsers(Response response, User user)
        {
            var workflowStepRepository = new WorkflowStepRepository();

            var workflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
            var responseStep = workflowSteps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
            // Only earlier, non-excluded steps are offered for a return.
            var workflowStepsBefore = workflowSteps.Where(x => x.Position < response.WorkflowPosition && x.StepUser.ExcludeFromWorkflow == false).ToList();

            var lookupList = new List<LookupListItem<User>>();
            foreach (var workflowStep in workflowStepsBefore)
            {
                var listItem = new LookupListItem<User>();
                listItem.Text = workflowStep.StepUser.DisplayName;
                listItem.Value = workflowStep.StepUser;

                lookupList.Add(listItem);
            }

            // make the first item the default
            if (lookupList.Count > 0)
            {
                // Reversing puts the nearest earlier step first so that it becomes the default.
                // For example, at position 4 the steps 1, 2 and 3 are listed as 3, 2, 1, with 3
                // preselected.
                lookupList.Reverse();
                lookupList[0].IsDefault = true;
            }

            return lookupList;
        }

        #region Private Methods

        /// <summary>
        /// Gets the next user in the workflow
        /// </summary>
        private User GetNextStepUser(Response response, User user)
        {
            var workflowStepRepository = new WorkflowStepRepository();
            var workflowSteps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
            // Unlike MoveToNextStep, this gives no next user when the response has no current
            // step, so the caption then falls back to "Submit".
            var responseStep = workflowSteps.FirstOrDefault(x => x.Position == response.WorkflowPosition);

            // there is no workflow
            if (responseStep == null)
                return null;

            // The same selection rule as MoveToNextStep: the first later step whose user is not
            // excluded.
            var nextStep = workflowSteps.FirstOrDefault(x => x.Position > responseStep.Position && x.StepUser.ExcludeFromWorkflow == false);
            if (nextStep != null)
                return nextStep.StepUser;

            return null;
        }

        /// <summary>
        /// Notifies the nearest faculty administrator that the response has been returned
        /// </summary>
        private void NotifyNearestFacultyAdministratorOfReturn(Response response, User user)
        {
            // The list may be empty; outside production a test email is still sent, but in
            // production no email goes out.
            var faculties = FindNearestFacultyAdministrators(response, user);

            // load the text template
            var assembly = Assembly.GetExecutingAssembly();
            // Subject and body are text resources embedded in this assembly. The subject is used
            // as it is read.
            var subjectStream = new StreamReader(assembly.GetManifestResourceStream("SelfEvaluation.Plugins.Partners.EmailText.FacultyAdministratorReturnEmailSubject.txt"));
            var subject = subjectStream.ReadToEnd();
            var messageStream = new StreamReader(assembly.GetManifestResourceStream("SelfEvaluation.Plugins.Partners.EmailText.FacultyAdministratorReturnEmailBody.html"));
            // String.Replace fills only the {0} and {1} tokens, so any other braces in the HTML
            // body stay untouched, unlike with String.Format.
            var message = messageStream.ReadToEnd()
                .Replace("{0}", User.ParseDisplayName(user.FirstName, user.LastName))
                .Replace("{1}", user.Email);

            // send emails
            if (EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.Production)
            {
                // In production, each administrator gets a separate copy of the same message.
                foreach (var faculty in faculties)
                {
                    EmailHelper.SendEmail(faculty.Email, subject, message);
                }
            }
            else
            {
                // append list of intended recipients
                message += "<br><br>";
                // Outside production, the names and addresses of the intended recipients are
                // appended to the body, so the single test email shows who would have received it.
                foreach (var faculty in faculties)
                {
                    message += String.Format("{0} ({1})<br>", User.ParseDisplayName(faculty.FirstName, faculty.LastName), faculty.Email);
                }

                EmailHelper.SendEmail(SystemSettings.Current.EmailTestAddress, subject, message);
            }
        }

        /// <summary>
        /// Finds the nearest faculty administrator
        /// </summary>
        private List<User> FindNearestFacultyAdministrators(Response response, User user)
        {
            var userRepository = new UserRepository();
            var administrators = new List<User>();

            // if primary survey
            if (response.ResponseType == "Primary")
            {
                // if there is a subdivision
                if (user.PrimarySubdivision != null)
                {
                    // Subdivision administrators take precedence over division administrators.
                    administrators = userRepository.GetFacultyAdministratorsForSubdivision(user.PrimarySubdivision.Id);
                }

                // if there is no division administrator and there is a division
                if (administrators.Count == 0 && user.PrimaryDivision != null)
                {
                    // The division is consulted only as a fallback when the subdivision gave no
                    // administrators or the user has no subdivision.
                    administrators = userRepository.GetFacultyAdministratorsForDivision(user.PrimaryDivision.Id);
                }
            }

            // if secondary survey
            else
            {
                // if there is a subdivision
                if (user.SecondarySubdivision != null)
                {
                    administrators = userRepository.GetFacultyAdministratorsForSubdivision(user.SecondarySubdivision.Id);
                }

                // if there is no division administrator and there is a division
                if (administrators.Count == 0 && user.SecondaryDivision != null)
                {
                    administrators = userRepository.GetFacultyAdministratorsForDivision(user.SecondaryDivision.Id);
                }
            }

            // A null from the repository becomes an empty list, so callers can enumerate the
            // result without checking for null.
            return administrators ?? new List<User>();
        }

        /// <summary>
        /// Builds a WorkflowAction object
        /// </summary>
        private WorkflowAction BuildWorkflowAction(Response response, User actingUser, User targetUser, string description)
        {
            // The action is only built here, not saved; each caller saves it through its own
            // repository inside its unit of work. Timestamps use local time.
            var workflowAction = new WorkflowAction();
            workflowAction.Response = response;
            workflowAction.ActingUser = actingUser;
            workflowAction.TargetUser = targetUser;
            workflowAction.Action = description;
            workflowAction.Timestamp = DateTime.Now;

            return workflowAction;
        }

        /// <summary>
        /// Creates a WorkflowAction object and saves it
        /// </summary>
        private WorkflowAction CreateWorkflowAction(Response response, User actingUser, User targetUser, string description)
        {
            // This holds the same fields as BuildWorkflowAction, but the entity is saved at once
            // through a generic repository instead of by the caller.
            var repository = new EntityRepository<WorkflowAction>();
            var entity = new WorkflowAction();
            entity.Response = response;
            entity.ActingUser = actingUser;
            entity.TargetUser = targetUser;
            entity.Action = description;
            entity.Timestamp = DateTime.Now;

            repository.Save(entity);

            return entity;
        }

        /// <summary>
        /// Creates a WorkflowTask object and saves it
        /// </summary>
        private WorkflowTask CreateWorkflowTask(Response response, User fromUser, User toUser, string description)
        {
            // The task records sender, recipient, description and creation time, and is saved at
            // once through a generic repository.
            var repository = new EntityRepository<WorkflowTask>();
            var entity = new WorkflowTask();
            entity.Response = response;
            entity.FromUser = fromUser;
            entity.ToUser = toUser;
            entity.Task = description;
            entity.CreatedOn = DateTime.Now;

            repository.Save(entity);

            return entity;
        }

        #endregion
    }
}
