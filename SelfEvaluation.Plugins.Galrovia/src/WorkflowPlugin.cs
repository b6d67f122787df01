/*
 * Moves a self-evaluation response along its per-user chain of workflow steps and supplies the
 * button labels and user choices a screen needs to drive those moves. Every move loads the steps
 * for the response owner and response type, finds the target step by its position or its step
 * user, and records a WorkflowAction. It then updates WorkflowPosition and WorkflowTask and saves
 * the response inside one unit of work, so the action and the response change commit together.
 * Advancing from position 1 also copies the owner's titles, department, division and delegate
 * details onto the response. Returning a response to its owner emails the nearest faculty
 * administrators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;

using System.Web;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Configuration;

namespace SelfEvaluation.Plugins.Galrovia
{
    public class WorkflowPlugin : IWorkflowPlugin
    {
        /// <summary>
        /// Steps the response back by exactly one step to the step held by the recalling user. For
        /// a Faculty Administrator, that is the first step whose step user is one of the user's
        /// aliases; for anyone else, it is the user's own step. For example, with the response at
        /// position 3 and the user's step at 2, it moves to 2; if the user's step is at 1, nothing
        /// is saved and the unit of work is disposed without a commit.
        /// </summary>
        public void Recall(Response response, User user)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();

                var steps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                var currentStep = steps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
                var prevStep = (user.UserType == "Faculty Administrator") ? steps.FirstOrDefault(x => user.Aliases.Exists(y => y.Id == x.StepUser.Id)) : steps.FirstOrDefault(x => x.StepUser.Id == user.Id);

                if (prevStep != null && currentStep != null && prevStep.Position == (currentStep.Position - 1))
                {
                    var action = BuildWorkflowAction(response, user, user, "Recall Response");
                    workflowActionRepository.Save(action);

                    response.WorkflowPosition = prevStep.Position;
                    // Whoever now holds the response reviews it, unless the recaller owns the
                    // response, in which case the owner revises it.
                    response.WorkflowTask = "Review";
                    if (user.Id == response.User.Id)
                    {
                        response.WorkflowTask = "Revise";
                    }
                    responseRepository.Save(response);
                    unitOfWork.Commit();
                }
            }
        }

        /// <summary>
        /// Jumps the response to the first step whose step user is toUser, with no check that it
        /// lies ahead of or behind the current step. If toUser holds no step, nothing is recorded
        /// or saved.
        /// </summary>
        public void MoveToStep(Response response, User fromUser, User toUser)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();
                
                var steps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                var currentStep = steps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
                var newStep = steps.FirstOrDefault(x => x.StepUser.Id == toUser.Id);

                if (newStep != null)
                {
                    var action = this.BuildWorkflowAction(response, fromUser, toUser, "Skip To Workflow Step");
                    workflowActionRepository.Save(action);

                    response.WorkflowPosition = newStep.Position;
                    response.WorkflowTask = "Review";
                    if (response.User.Id == toUser.Id)
                    {
                        response.WorkflowTask = "Revise";
                    }
                    responseRepository.Save(response);
                    unitOfWork.Commit();
                }
            }
        }

        /// <summary>
        /// Advances the response to the first later step whose step user is not excluded from the
        /// workflow. If there is no such step, the response is completed. An action is saved in
        /// both cases; its target is null when completing.
        /// </summary>
        public void MoveToNextStep(Response response, User user)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();

                var steps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                var currentStep = steps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
                // Steps come in the order the repository returns them, so this is the nearest
                // later step only if that order is ascending by position.
                var nextStep = steps.FirstOrDefault(x => x.Position > response.WorkflowPosition && !x.StepUser.ExcludeFromWorkflow);


                var action = default(WorkflowAction);
                // The owner acting on their own response counts as a submission; anyone else
                // acting counts as an approval.
                var activity = (response.User.Id == user.Id ? "Submit Response" : "Approve Response");

                if (nextStep == null)
                {
                    action = this.BuildWorkflowAction(response, user, null, activity);
                }
                else
                {
                    action = this.BuildWorkflowAction(response, user, nextStep.StepUser, activity);
                }

                workflowActionRepository.Save(action);

                // At the first step, the response takes a snapshot of the organizational and
                // appointment data at submission time. Titles and dates come from the response
                // owner, while department, division, subdivision and delegate come from the acting
                // user.
                if (response.WorkflowPosition == 1)
                {
                    var userRepository = new UserRepository();

                    // copy user title data to response
                    response.HospitalTitle = response.User.FullHospitalTitle;
                    response.MedicalSchoolTitle = response.User.FullMedicalSchoolTitle;

                    // Any response type other than "Primary" uses the secondary division,
                    // subdivision and delegate.
                    if (response.ResponseType == "Primary")
                    {
                        response.Department = user.Department != null ? user.Department.Name : string.Empty;

                        var chairs = user.Department != null ? userRepository.GetDepartmentChairs(user.Department.Id) : new List<User>();
                        // Several chairs are joined with "|", keeping first and last names at
                        // matching indexes. For example, chairs Ann Lee and Bo Kim give "Ann|Bo"
                        // and "Lee|Kim". With no department or no chairs, the fields are empty
                        // strings.
                        response.DepartmentChairFirstName = chairs.Count > 0 ? string.Join("|", chairs.Select(u => u.FirstName).ToArray()) : string.Empty;
                        response.DepartmentChairLastName = chairs.Count > 0 ? string.Join("|", chairs.Select(u => u.LastName).ToArray()) : string.Empty;

                        response.Division = user.PrimaryDivision != null ? user.PrimaryDivision.Name : string.Empty;

                        var chiefs = user.PrimaryDivision != null ? userRepository.GetDivisionChiefs(user.PrimaryDivision.Id) : new List<User>();
                        response.DivisionChiefFirstName = chiefs.Count > 0 ? string.Join("|", chiefs.Select(u => u.FirstName).ToArray()) : string.Empty;
                        response.DivisionChiefLastName = chiefs.Count > 0 ? string.Join("|", chiefs.Select(u => u.LastName).ToArray()) : string.Empty;

                        response.Subdivision = user.PrimarySubdivision != null ? user.PrimarySubdivision.Name : string.Empty;

                        response.DelegateFirstName = user.PrimaryDelegate != null ? user.PrimaryDelegate.FirstName : string.Empty;
                        response.DelegateLastName = user.PrimaryDelegate != null ? user.PrimaryDelegate.LastName : string.Empty;
                    }
                    else
                    {
                        response.Department = user.Department != null ? user.Department.Name : string.Empty;

                        var chairs = user.Department != null ? userRepository.GetDepartmentChairs(user.Department.Id) : new List<User>();
                        response.DepartmentChairFirstName = chairs.Count > 0 ? string.Join("|", chairs.Select(u => u.FirstName).ToArray()) : string.Empty;
                        response.DepartmentChairLastName = chairs.Count > 0 ? string.Join("|", chairs.Select(u => u.LastName).ToArray()) : string.Empty;

                        response.Division = user.SecondaryDivision != null ? user.SecondaryDivision.Name : string.Empty;

                        var chiefs = user.SecondaryDivision != null ? userRepository.GetDivisionChiefs(user.SecondaryDivision.Id) : new List<User>();
                        response.DivisionChiefFirstName = chiefs.Count > 0 ? string.Join("|", chiefs.Select(u => u.FirstName).ToArray()) : string.Empty;
                        response.DivisionChiefLastName = chiefs.Count > 0 ? string.Join("|", chiefs.Select(u => u.LastName).ToArray()) : string.Empty;

                        response.Subdivision = user.SecondarySubdivision != null ? user.SecondarySubdivision.Name : string.Empty;

                        response.DelegateFirstName = user.SecondaryDelegate != null ? user.SecondaryDelegate.FirstName : string.Empty;
                        response.DelegateLastName = user.SecondaryDelegate != null ? user.SecondaryDelegate.LastName : string.Empty;
                    }

                    // evaluation appointment info
                    response.HospitalEffectiveDate = response.User.HospitalEffectiveDate;
                    response.HospitalInactiveDate = response.User.HospitalInactiveDate;
                    response.MedicalSchoolEffectiveDate = response.User.MedicalSchoolEffectiveDate;
                    response.MedicalSchoolInactiveDate = response.User.MedicalSchoolInactiveDate;
                    response.YearsInRank = response.User.YearsInRank;
                }

                // Completion clears position and task, so later lookups by WorkflowPosition find
                // no current step.
                if (nextStep == null)
                {
                    response.Status = "Completed";
                    response.CompletedAt = DateTime.Now;
                    response.WorkflowPosition = null;
                    response.WorkflowTask = null;
                }
                else
                {
                    // SubmittedAt is stamped only when leaving the first step. The next holder
                    // always gets "Review", even if that holder is the owner.
                    if (currentStep.Position == 1)
                    {
                        response.SubmittedAt = DateTime.Now;
                    }
                    response.WorkflowPosition = nextStep.Position;
                    response.WorkflowTask = "Review";
                }

                responseRepository.Save(response);
                unitOfWork.Commit();
            }
        }

        /// <summary>
        /// Returns the response to toUser's step, with no check that the step comes before the
        /// current one. When fromUser is a Faculty Administrator, the match is against toUser's
        /// aliases rather than toUser itself.
        /// </summary>
        public void MoveToPreviousStep(Response response, User fromUser, User toUser)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                var workflowStepRepository = new WorkflowStepRepository();
                var workflowActionRepository = new WorkflowActionRepository();
                var responseRepository = new ResponseRepository();

                var steps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
                var currentStep = steps.FirstOrDefault(x => x.Position == response.WorkflowPosition);

                var prevStep = default(WorkflowStep);
                if (fromUser.UserType == "Faculty Administrator")
                {
                    prevStep = steps.FirstOrDefault(x => toUser.Aliases.Exists(y => y.Id == x.StepUser.Id));
                }
                else
                {
                    prevStep = steps.FirstOrDefault(x => x.StepUser.Id == toUser.Id);
                }

                if (prevStep != null)
                {
                    var action = this.BuildWorkflowAction(response, fromUser, toUser, "Return Response");
                    workflowActionRepository.Save(action);

                    response.WorkflowPosition = prevStep.Position;
                    response.WorkflowTask = "Review";
                    // Returning to the owner means revision, and the faculty administrators
                    // nearest the owner are emailed. The emails go out before the unit of work
                    // commits.
                    if (response.User.Id == toUser.Id)
                    {
                        response.WorkflowTask = "Revise";
                        this.NotifyNearestFacultyAdministratorOfReturn(response, toUser);
                    }
                    responseRepository.Save(response);
                    unitOfWork.Commit();
                }
            }
        }

        /// <summary>
        /// System and department-level users get fixed labels. Everyone else gets a label naming
        /// the next step's user, with the user type mapped to a role name: Faculty becomes
        /// "Delegate", Division Chief becomes "Vice Chair" and Department Chair becomes "Chair".
        /// Any other type is shown as is, for example "Submit To Dean (name)". When there is no
        /// next step user, the label is "Submit".
        /// </summary>
        public string GetNextStepButtonText(Response response, User user)
        {
            if (user.UserType == "System Administrator")
            {
                return "Skip To Selected";
            }
            else if (user.UserType == "Department Chair")
            {
                return "Complete";
            }
            else
            {
                var nextUser = this.GetNextStepUser(response, user);
                if (nextUser != null)
                {
                    if (nextUser.UserType == "Faculty")
                        return string.Format("Submit To Delegate ({0})", nextUser.DisplayName);
                    else if (nextUser.UserType == "Division Chief")
                        return string.Format("Submit To Vice Chair ({0})", nextUser.DisplayName);
                    else if (nextUser.UserType == "Department Chair")
                        return string.Format("Submit To Chair ({0})", nextUser.DisplayName);
                    else
                        return string.Format("Submit To {0} ({1})", nextUser.UserType, nextUser.DisplayName);
                }
                else
                {
                    return "Submit";
                }
            }
        }

        /// <summary>
        /// The label is constant and ignores both arguments.
        /// </summary>
        public string GetPreviousStepButtonText(Response response, User user)
        {
            return "Return To Selected";
        }

        /// <summary>
        /// Lists every later, non-excluded step user as a choice, in repository order, and marks
        /// the first as the default. For a completed response, WorkflowPosition is null, so the
        /// lifted comparison is false for every step and the list is empty.
        /// </summary>
        public List<LookupListItem<User>> GetNextStepUsers(Response response, User user)
        {
            var workflowStepRepository = new WorkflowStepRepository();
            var steps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
            var currentStep = steps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
            var nextSteps = steps.Where(x => x.Position > response.WorkflowPosition && !x.StepUser.ExcludeFromWorkflow).ToList();

            var result = new List<LookupListItem<User>>();
            foreach (var step in nextSteps)
            {
                var item = new LookupListItem<User>();
                item.Text = step.StepUser.DisplayName;
                item.Value = step.StepUser;
                result.Add(item);
            }

            if (result.Count > 0)
            {
                result[0].IsDefault = true;
            }

            return result;
        }

        /// <summary>
        /// Lists every earlier, non-excluded step user. The list is reversed so that, with steps in
        /// ascending order, the nearest earlier step comes first and is the default. For example,
        /// earlier positions 1 and 2 with the current step at 3 give [2, 1], with 2 as the default.
        /// </summary>
        public List<LookupListItem<User>> GetPreviousStepUsers(Response response, User user)
        {
            var workflowStepRepository = new WorkflowStepRepository();
            var steps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
            var currentStep = steps.FirstOrDefault(x => x.Position == response.WorkflowPosition);
            var prevSteps = steps.Where(x => x.Position < response.WorkflowPosition && !x.StepUser.ExcludeFromWorkflow).ToList();

            var result = new List<LookupListItem<User>>();
            foreach (var step in prevSteps)
            {
                var item = new LookupListItem<User>();
                item.Text = step.StepUser.DisplayName;
                item.Value = step.StepUser;
                result.Add(item);
            }

            if (result.Count > 0)
            {
                result.Reverse();
                result[0].IsDefault = true;
            }

            return result;
        }

        /// <summary>
        /// Returns null when the response has no current step, such as after completion, or when no
        /// later non-excluded step exists. GetNextStepButtonText then shows "Submit".
        /// </summary>
        private User GetNextStepUser(Response response, User user)
        {
            var workflowStepRepository = new WorkflowStepRepository();
            var steps = workflowStepRepository.GetWorkflowStepsForResponse(response.User.Id, response.ResponseType);
            var responseStep = steps.FirstOrDefault(x => x.Position == response.WorkflowPosition);

            if (responseStep != null)
            {
                var nextStep = steps.FirstOrDefault(x => x.Position > responseStep.Position && !x.StepUser.ExcludeFromWorkflow);
                if (nextStep != null) return nextStep.StepUser;
            }

            return null;
        }

        /// <summary>
        /// Builds the return notice from file templates. It substitutes "{0}" with the returned-to
        /// user's display name and "{1}" with their email by plain string replacement rather than
        /// string.Format.
        /// </summary>
        private void NotifyNearestFacultyAdministratorOfReturn(Response response, User user)
        {
            var nearestFacultyAdminsitrators = this.FindNearestFacultyAdministrators(response, user);

            var subject = FileHelper.ReadStringFromFile("~/EmailText/FacultyAdministratorReturnEmailSubject.txt");
            var body = FileHelper.ReadStringFromFile("~/EmailText/FacultyAdministratorReturnEmailBody.html");
            body = body.Replace("{0}", User.ParseDisplayName(user.FirstName, user.LastName)).Replace("{1}", user.Email);

            // In production, each administrator gets their own copy, and an empty list sends
            // nothing. Elsewhere, one message always goes to the configured test address, with the
            // intended recipients listed beneath the body.
            if (EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.Production)
            {
                foreach (var admin in nearestFacultyAdminsitrators)
                {
                    EmailHelper.SendEmail(admin.Email, subject, body);
                }
            }
            else
            {
                body += "<br><br>";
                foreach (var admin in nearestFacultyAdminsitrators)
                {
                    body += string.Format("{0} ({1})<br>", User.ParseDisplayName(admin.FirstName, admin.LastName), admin.Email);
                }
                EmailHelper.SendEmail(SystemSettings.Current.EmailTestAddress, subject, body);
            }
        }

        /// <summary>
        /// Prefers the faculty administrators of the user's subdivision and falls back to those of
        /// the division when there is no subdivision or the subdivision has none. "Primary"
        /// responses use the primary assignments; any other type uses the secondary ones.
        /// </summary>
        private List<User> FindNearestFacultyAdministrators(Response response, User user)
        {
            var userRepository = new UserRepository();
            var result = new List<User>();

            if (response.ResponseType == "Primary")
            {
                if (user.PrimarySubdivision != null)
                {
                    result = userRepository.GetFacultyAdministratorsForSubdivision(user.PrimarySubdivision.Id);
                }
                if (result.Count == 0 && user.PrimaryDivision != null)
                {
                    result = userRepository.GetFacultyAdministratorsForDivision(user.PrimaryDivision.Id);
                }
            }
            else
            {
                if (user.SecondarySubdivision != null)
                {
                    result = userRepository.GetFacultyAdministratorsForSubdivision(user.SecondarySubdivision.Id);
                }
                if (result.Count == 0 && user.SecondaryDivision != null)
                {
                    result = userRepository.GetFacultyAdministratorsForDivision(user.SecondaryDivision.Id);
                }
            }

            // Gives callers an empty list instead of null when the division lookup returns null.
            return result ?? new List<User>();
        }

        /// <summary>
        /// Only creates the action object and stamps it with local time. The caller saves it inside
        /// its own unit of work, so it commits or rolls back with the response change.
        /// </summary>
        private WorkflowAction BuildWorkflowAction(Response response, User actingUser, User targetUser, string description)
        {
            var action = new WorkflowAction()
            {
                Response = response,
                ActingUser = actingUser,
                TargetUser = targetUser,
                Action = description,
                Timestamp = DateTime.Now
            };
            return action;
        }

        /// <summary>
        /// Unlike BuildWorkflowAction, this saves the action immediately through a generic
        /// repository instead of leaving that to the caller.
        /// </summary>
        private WorkflowAction CreateWorkflowAction(Response response, User actingUser, User targetUser, string description)
        {
            var repository = new EntityRepository<WorkflowAction>();
            var action = new WorkflowAction();
            action.Response = response;
            action.ActingUser = actingUser;
            action.TargetUser = targetUser;
            action.Action = description;
            action.Timestamp = DateTime.Now;
            repository.Save(action);
            return action;
        }

        /// <summary>
        /// Records a task handed from one user to another, stamped with local time and saved
        /// immediately through a generic repository.
        /// </summary>
        private WorkflowTask CreateWorkflowTask(Response response, User fromUser, User toUser, string description)
        {
            var repository = new EntityRepository<WorkflowTask>();
            var task = new WorkflowTask();
            task.Response = response;
            task.FromUser = fromUser;
            task.ToUser = toUser;
            task.Task = description;
            task.CreatedOn = DateTime.Now;
            repository.Save(task);
            return task;
        }
    }
}
