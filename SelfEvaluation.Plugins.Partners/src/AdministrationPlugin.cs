/*
 * Manages the self-evaluation workflow from the administration side. It rebuilds each user's
 * approval chains after hierarchy changes and moves open responses and tasks to the approver who
 * should now hold them. It also keeps a user's responses in line with their profile, creating or
 * removing responses as eligibility changes, sends reminder emails from stored or embedded
 * templates, and passes report filters to query objects. Every chain comes from
 * GetStepsForSinglePath, which puts the user at position 1 and then follows delegate links upward.
 * The rebuild methods delete old steps, save new ones and move response positions inside one
 * UnitOfWork that commits at the end. "Primary" and "Secondary" chains and responses are handled
 * separately throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Commands;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Plugins.Partners.Queries;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Helpers;
using SelfEvaluation.Configuration;

namespace SelfEvaluation.Plugins.Partners
{
    /// <summary>
    /// Stateless: each method creates its own repositories, so instances hold no data between
    /// calls.
    /// </summary>
    public class AdministrationPlugin : IAdministrationPlugin
    {
        /// <summary>
        /// Returns the result of PossibleSuperiorsForUserQuery built from userId alone; the
        /// department, division and subdivision arguments are not passed to it.
        /// </summary>
        public List<User> GetPossibleSuperiors(int? departmentId, int? divisionId, int? subdivisionId, int? userId)
        {
            UserRepository repo = new UserRepository();
            
            List<User> returnValue = new List<User>();
            returnValue = repo.GetList(new PossibleSuperiorsForUserQuery(userId));

            // A null list from the repository becomes an empty list, so callers can iterate
            // without a null check.
            return returnValue ?? new List<User>();
        }

        /// <summary>
        /// Replaces both chains of userBeingChanged. A chain is rebuilt only when the matching
        /// delegate is set, so a user with no SecondaryDelegate ends up with no secondary steps at
        /// all.
        /// </summary>
        public void RebuildWorkflowsForUser(User userMakingChange, User userBeingChanged)
        {
            using (UnitOfWork session = UnitOfWork.Start())
            {
                UserRepository userRepo = new UserRepository();
                ResponseRepository responseRepo = new ResponseRepository();
                WorkflowStepRepository stepRepo = new WorkflowStepRepository();
                WorkflowActionRepository actionRepo = new WorkflowActionRepository();
                // The user list, old steps and responses are all loaded before anything is
                // deleted, so the responses reflect their state before the rebuild.
                List<User> users = userRepo.GetAll();
                List<WorkflowStep> existingStepsForUser = stepRepo.GetWorkflowStepsForUser(userBeingChanged.Id);
                List<Response> existingResponses = responseRepo.GetResponsesForUser(userBeingChanged.Id);

                //Delete all workflow steps for the user
                stepRepo.DeleteAllForUser(userBeingChanged.Id, "Primary");
                // Both types are deleted first so the newly saved steps do not sit beside stale
                // ones with the same positions.
                stepRepo.DeleteAllForUser(userBeingChanged.Id, "Secondary");

                //Rebuild primary steps for user
                if (userBeingChanged.PrimaryDelegate != null)
                {
                    // Steps come from the primary unit path and the primary delegate; position 1
                    // is the user themself.
                    List<WorkflowStep> steps = GetStepsForSinglePath(users, userBeingChanged, userBeingChanged.PrimaryDivision, userBeingChanged.PrimarySubdivision, userBeingChanged.PrimaryDelegate, "Primary");
                    // Keeps only open primary responses already past the submitter. A lifted
                    // comparison with a null position is false, so null positions drop out at the
                    // "> 1" test.
                    List<Response> responsesToUpdate = existingResponses.Where(x => x.ResponseType == "Primary" && x.Status != "Completed" && x.WorkflowPosition > 1 && x.WorkflowPosition != null).ToList();

                    // All new steps are saved before responses are repointed, within the same unit
                    // of work.
                    foreach (WorkflowStep step in steps)
                    {
                        stepRepo.Save(step);
                    }
                    foreach (Response r in responsesToUpdate)
                    {
                        // Every affected response goes to the same target: the first approver
                        // after the user who is not excluded. Example: user(1), A(2, excluded),
                        // B(3) gives position 3. If no such step exists, the position stays as it
                        // was and the response is still saved.
                        WorkflowStep newStep = steps.FirstOrDefault(x => x.Position > 1 && x.StepUser.ExcludeFromWorkflow == false);
                        if (newStep != null) r.WorkflowPosition = newStep.Position;
                        responseRepo.Save(r);
                    }
                }

                //Rebuild secondary steps for user
                if (userBeingChanged.SecondaryDelegate != null)
                {
                    // Same as the primary branch, but uses the secondary division, subdivision and
                    // delegate.
                    List<WorkflowStep> steps = GetStepsForSinglePath(users, userBeingChanged, userBeingChanged.SecondaryDivision, userBeingChanged.SecondarySubdivision, userBeingChanged.SecondaryDelegate, "Secondary");
                    // Open secondary responses past the submitter; null positions are excluded as
                    // above.
                    List<Response> responsesToUpdate = existingResponses.Where(x => x.ResponseType == "Secondary" && x.Status != "Completed" && x.WorkflowPosition > 1 && x.WorkflowPosition != null).ToList();

                    foreach (WorkflowStep step in steps)
                    {
                        stepRepo.Save(step);
                    }
                    foreach (Response r in responsesToUpdate)
                    {
                        // Same choice as the primary branch: the first non-excluded approver after
                        // position 1.
                        WorkflowStep newStep = steps.FirstOrDefault(x => x.Position > 1 && x.StepUser.ExcludeFromWorkflow == false);
                        if (newStep != null) r.WorkflowPosition = newStep.Position;
                        responseRepo.Save(r);
                    }
                }

                // A single commit covers the deletes and saves for both chains, so they persist
                // together.
                session.Commit();
            }
        }
        /// <summary>
        /// After userBeingChanged's own position moves, rebuilds the chains of the users whose
        /// chains contain them. Open responses that had already moved past that user are advanced
        /// to the next non-excluded approver after them in the new chain, and the move is logged as
        /// an approval.
        /// </summary>
        public void RebuildWorkflowsForSubordinates(User userMakingChange, User userBeingChanged)
        {
            using (UnitOfWork session = UnitOfWork.Start())
            {
                UserRepository userRepo = new UserRepository();
                ResponseRepository responseRepo = new ResponseRepository();
                WorkflowStepRepository stepRepo = new WorkflowStepRepository();
                WorkflowActionRepository actionRepo = new WorkflowActionRepository();

                //Get all subordinate steps
                List<WorkflowStep> existingStepsInvolvingUser = stepRepo.GetWorkflowStepsInvolvingUser(userBeingChanged.Id);
                // Drops the changed user's own chains, leaving only steps in other users' chains.
                List<WorkflowStep> subordinateSteps = existingStepsInvolvingUser.Where(x => x.WorkflowUser.Id != userBeingChanged.Id).ToList();

                //Recalculate their paths
                List<User> users = userRepo.GetAll();
                foreach (WorkflowStep step in subordinateSteps)
                {
                    // Loads the responses of the chain's owner, not of the changed user.
                    List<Response> responses = responseRepo.GetResponsesForUser(step.WorkflowUser.Id);
                    // Only open responses of the same type as this step are considered.
                    List<Response> responsesToUpdate = responses.Where(x => x.Status != "Completed" && x.ResponseType == step.WorkflowType).ToList();
                    foreach (Response response in responsesToUpdate)
                    {
                        // The owner is taken from the freshly loaded user list so the rebuild uses
                        // current delegate data.
                        User u = users.FirstOrDefault(x => x.Id == response.User.Id);
                        List<WorkflowStep> steps = new List<WorkflowStep>();
                        // The chain is deleted and rebuilt once per matching response. A response
                        // type other than "Primary" or "Secondary" leaves steps empty and deletes
                        // nothing.
                        if (response.ResponseType == "Primary")
                        {
                            stepRepo.DeleteAllForUser(u.Id, "Primary");
                            steps = GetStepsForSinglePath(users, u, u.PrimaryDivision, u.PrimarySubdivision, u.PrimaryDelegate, "Primary");
                        }
                        else if (response.ResponseType == "Secondary")
                        {
                            stepRepo.DeleteAllForUser(u.Id, "Secondary");
                            steps = GetStepsForSinglePath(users, u, u.SecondaryDivision, u.SecondarySubdivision, u.SecondaryDelegate, "Secondary");
                        }
                        // Saves the new chain before the response position is compared and
                        // changed.
                        foreach (WorkflowStep s in steps)
                        {
                            stepRepo.Save(s);
                        }
                        // step.Position is the changed user's position in the old chain. Only
                        // responses beyond it, which that user had already passed on, are moved; a
                        // null position compares false and is skipped.
                        if (response.WorkflowPosition > step.Position)
                        {
                            WorkflowStep newUserStep = steps.FirstOrDefault(x => x.StepUser.Id == userBeingChanged.Id);
                            // Example: new chain owner(1), changed user(2), C(3, excluded), D(4)
                            // gives D at position 4. If the changed user is missing from the new
                            // chain, newStep is null.
                            WorkflowStep newStep = newUserStep == null ? null : steps.FirstOrDefault(x => x.Position > newUserStep.Position && !x.StepUser.ExcludeFromWorkflow);
                            // With no later non-excluded approver, the response is left unsaved at
                            // its old position and no action is recorded.
                            if (newStep == null) continue;
                            response.WorkflowPosition = newStep.Position;
                            responseRepo.Save(response);

                            // Records the move as an "Approve Response" by the changed user aimed
                            // at the new step user, so the history shows how the response got
                            // there.
                            WorkflowAction action = new WorkflowAction();
                            action.Response = response;
                            action.ActingUser = userBeingChanged;
                            action.TargetUser = newStep.StepUser;
                            action.Action = "Approve Response";
                            action.Timestamp = DateTime.Now;
                            actionRepo.Save(action);
                        }
                    }
                }

                session.Commit();
            }
        }

        /// <summary>
        /// For every open response of the users returned by the subordinates query, checks the
        /// active task. If its recipient is not in that list, the task goes to the next superior
        /// after userBeingChanged who is not excluded. Works through CommandExecutor, without a
        /// UnitOfWork here.
        /// </summary>
        public void ReassignWorkflowTasksOnPrimaryDelegateChange(SelfEvaluation.Domain.Entities.User userMakingChange, SelfEvaluation.Domain.Entities.User userBeingChanged, int? previousPrimaryDelegateId)
        {
            EntityRepository<User> userRepo = new EntityRepository<User>();
            EntityRepository<Response> responseRepo = new EntityRepository<Response>();
            EntityRepository<WorkflowTask> taskRepo = new EntityRepository<WorkflowTask>();

            // The order of this list matters: entries after userBeingChanged are treated as the
            // next approvers upward.
            List<User> superiors = userRepo.GetList(new UserByIdAndSuperiorsQuery(userBeingChanged.Id));
            List<User> subordinates = userRepo.GetList(new UserByIdAndSubordinatesQuery(userBeingChanged.Id));
            foreach (User user in subordinates)
            {
                List<Response> responses = responseRepo.GetList(new ResponsesFromUserQuery(user.Id));
                List<Response> responsesToUpdate = responses.Where(x => x.Status != "Completed").ToList();
                foreach (Response response in responsesToUpdate)
                {
                    // Responses without an active task are skipped.
                    WorkflowTask activeTask = taskRepo.GetOne(new ActiveWorkflowTaskForResponseQuery(response.Id));
                    if (activeTask != null)
                    {
                        // A task still addressed to someone inside the subordinate list stays
                        // where it is.
                        bool needsReassignment = (subordinates.Exists(userToCheck => userToCheck.Id == activeTask.ToUser.Id) == false);
                        if (needsReassignment)
                        {
                            // If userBeingChanged is not in the superiors list, n starts at Count
                            // and nothing is reassigned.
                            int i = superiors.FindIndex(x => x.Id == userBeingChanged.Id);
                            // Example: superiors [changed, Y (excluded), Z] gives i = 0, then n =
                            // 1, then n = 2 after skipping Y, so the task goes to Z.
                            int n = i >= 0 ? i + 1 : superiors.Count;
                            while (n < superiors.Count && superiors[n].ExcludeFromWorkflow == true) n++;
                            // When every later superior is excluded, or none exists, the task
                            // stays with its current recipient.
                            if (n < superiors.Count) CommandExecutor.Execute(new ReassignActiveWorkflowTaskForResponseCommand(response.Id, userMakingChange.Id, superiors[n].Id));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First copies the user's current profile data into their responses for active
        /// evaluations. It then creates missing responses or deletes unstarted ones, depending on
        /// whether the user may submit and is still active.
        /// </summary>
        public void SyncResponsesForUser(User user)
        {
            ResponseRepository repo = new ResponseRepository();
            List<Response> responses = repo.GetResponsesForUser(user.Id);

            WorkflowTaskRepository taskRepo = new WorkflowTaskRepository();
            foreach (Response r in responses)
            {
                // Responses whose evaluation is not "Active" keep the values they already have.
                if (r.Evaluation.Status == "Active")
                {
                    r.HospitalTitle = user.ElrerexTitle;
                    r.MedicalSchoolTitle = user.FullMedicalSchoolTitle;
                    // A missing department, division or subdivision is stored as an empty string
                    // rather than null.
                    r.Department = user.Department != null ? user.Department.Name : string.Empty;
                    // Any type other than "Primary" takes the secondary division and subdivision.
                    if (r.ResponseType == "Primary")
                    {
                        r.Division = user.PrimaryDivision != null ? user.PrimaryDivision.Name : string.Empty;
                        r.Subdivision = user.PrimarySubdivision != null ? user.PrimarySubdivision.Name : string.Empty;
                    }
                    else
                    {
                        r.Division = user.SecondaryDivision != null ? user.SecondaryDivision.Name : string.Empty;
                        r.Subdivision = user.SecondarySubdivision != null ? user.SecondarySubdivision.Name : string.Empty;
                    }
                    r.HospitalEffectiveDate = user.HospitalEffectiveDate;
                    r.HospitalInactiveDate = user.HospitalInactiveDate;
                    r.MedicalSchoolEffectiveDate = user.MedicalSchoolEffectiveDate;
                    r.MedicalSchoolInactiveDate = user.MedicalSchoolInactiveDate;
                    r.YearsInRank = user.YearsInRank;
                    repo.Save(r);
                }
            }

            // The user counts as eligible when their role submits responses and neither inactive
            // date has passed; a null date counts as still active.
            if (RoleSettings.For(user.UserType).WorkflowRights.SubmitsResponse && (user.HospitalInactiveDate == null || user.HospitalInactiveDate.Value > DateTime.Now) && (user.MedicalSchoolInactiveDate == null || user.MedicalSchoolInactiveDate.Value > DateTime.Now))
            {
                //Create new responses as necessary
                EvaluationRepository evalRepo = new EvaluationRepository();
                // A user without a department gets no evaluations, so nothing is created or
                // deleted in this branch.
                List<Evaluation> evaluations = user.Department != null ? evalRepo.EvaluationsForDepartment(user.Department.Id) : new List<Evaluation>();
                foreach (Evaluation evaluation in evaluations)
                {
                    // A primary response needs more than one entry in WorkflowSteps,
                    // EvaluationRequired exactly "Yes", and an active evaluation.
                    if (user.WorkflowSteps.Count > 1 && user.EvaluationRequired == "Yes" && evaluation.Status == "Active")
                    {
                        // An existing primary response of any status blocks a new one, so this
                        // creates at most one per evaluation.
                        Response existingResponse = responses.FirstOrDefault(x => x.Evaluation.Id == evaluation.Id && x.ResponseType == "Primary");
                        if (existingResponse == null)
                        {
                            Response newResponse = new Response();
                            newResponse.Evaluation = evaluation;
                            newResponse.User = user;
                            newResponse.Status = "Not Started";
                            newResponse.ResponseType = "Primary";
                            // New responses start at position 1 with task "Submit", which places
                            // them with the submitter.
                            newResponse.WorkflowPosition = 1;
                            newResponse.WorkflowTask = "Submit";
                            repo.Save(newResponse);
                        }
                    }
                    else
                    {
                        // When the conditions fail, only a "Not Started" response is removed;
                        // started ones are kept.
                        Response existingResponse = responses.FirstOrDefault(x => x.Evaluation.Id == evaluation.Id && x.ResponseType == "Primary" && x.Status == "Not Started");
                        if (existingResponse != null)
                        {
                            // Tasks are deleted before the response they refer to.
                            taskRepo.DeleteWorkflowTasksForResponse(existingResponse.Id);
                            repo.Delete(existingResponse);
                        }
                    }

                    // Unlike the primary case, this depends on SecondaryDelegate being set, not on
                    // the number of workflow steps.
                    if (user.SecondaryDelegate != null && user.SecondaryEvaluationRequired == "Yes" && evaluation.Status == "Active")
                    {
                        // Any existing secondary response for this evaluation prevents a
                        // duplicate.
                        Response existingResponse = responses.FirstOrDefault(x => x.Evaluation.Id == evaluation.Id && x.ResponseType == "Secondary");
                        if (existingResponse == null)
                        {
                            Response newResponse = new Response();
                            newResponse.Evaluation = evaluation;
                            newResponse.User = user;
                            newResponse.Status = "Not Started";
                            newResponse.ResponseType = "Secondary";
                            newResponse.WorkflowPosition = 1;
                            newResponse.WorkflowTask = "Submit";
                            // Saved with the same starting state as a new primary response.
                            repo.Save(newResponse);
                        }
                    }
                    else
                    {
                        // Only a "Not Started" secondary response is removed when the conditions
                        // fail.
                        Response existingResponse = responses.FirstOrDefault(x => x.Evaluation.Id == evaluation.Id && x.ResponseType == "Secondary" && x.Status == "Not Started");
                        if (existingResponse != null)
                        {
                            taskRepo.DeleteWorkflowTasksForResponse(existingResponse.Id);
                            repo.Delete(existingResponse);
                        }
                    }
                }
            }
            else
            {
                //Remove responses as necessary
                List<Response> nonstartedResponses = responses.Where(x => x.Status == "Not Started").ToList();
                foreach (Response r in nonstartedResponses)
                {
                    // Tasks go before the response, as in the branch above.
                    taskRepo.DeleteWorkflowTasksForResponse(r.Id);
                    repo.Delete(r);
                }
            }
        }


        #region -- Reminders --

        /// <summary>The active reminder template of the type (Submitter or Reviewer), or null when none is active.</summary>
        private static ReminderTemplate GetActiveReminderTemplate(string type)
        {
            // Loads every template and filters in memory; if several are active, the first in
            // repository order wins.
            return new ReminderTemplateRepository().GetAll().FirstOrDefault(t => t.Active && t.Type == type);
        }

        /// <summary>
        /// A stored "SubmitterEmailBody" template takes priority over the embedded default HTML.
        /// </summary>
        public string GetReminderToSubmittersTemplate()
        {
            EmailTemplateRespository repo = new EmailTemplateRespository();
            EmailTemplate template = repo.GetByKey("SubmitterEmailBody");
            if (template == null)
            {
                System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                // The embedded resource serves as the default until a template has been saved.
                System.IO.StreamReader reader = new System.IO.StreamReader(thisExe.GetManifestResourceStream("SelfEvaluation.Plugins.Partners.EmailText.SubmitterEmailBody.html"));
                return reader.ReadToEnd();
            }
            else
            {
                return template.Text;
            }
        }
        /// <summary>
        /// Updates the template stored under the key, or creates it on first save, then commits.
        /// </summary>
        public void SaveReminderToSubmittersTemplate(string bodyTemplateText)
        {
            using (UnitOfWork session = UnitOfWork.Start())
            {
                EmailTemplateRespository repo = new EmailTemplateRespository();
                EmailTemplate template = repo.GetByKey("SubmitterEmailBody");
                if (template == null)
                {
                    template = new EmailTemplate() { Key = "SubmitterEmailBody" };
                }
                template.Text = bodyTemplateText;
                repo.Save(template);

                session.Commit();
            }
        }
        /// <summary>
        /// Sends the submitter reminder to users picked by the unit filters. In production it
        /// returns one result per recipient; elsewhere it returns an empty list.
        /// </summary>
        public List<SendEmailResult> SendReminderToSubmitters(User user, int? departmentId, int? divisionId, int? subdivisionId)
        {
            // Loaded first, but replaced below when an active reminder template exists.
            string bodyTemplate = GetReminderToSubmittersTemplate();
            List<SendEmailResult> results = new List<SendEmailResult>();

            UserRepository repo = new UserRepository();
            List<User> submitters = repo.GetList(new SubmitterUsersWhoNeedReminderQuery(departmentId, divisionId, subdivisionId));
            // The requesting user is put first, so they receive the same reminder and appear first
            // in the results.
            submitters.Insert(0, user);

            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            // The embedded subject is the default; an active "Submitter" reminder template
            // overrides both subject and body.
            System.IO.StreamReader reader = new System.IO.StreamReader(thisExe.GetManifestResourceStream("SelfEvaluation.Plugins.Partners.EmailText.SubmitterEmailSubject.txt"));
            string subject = reader.ReadToEnd();
            ReminderTemplate reminderTemplate = GetActiveReminderTemplate("Submitter");
            if (reminderTemplate != null)
            {
                subject = reminderTemplate.Subject;
                bodyTemplate = reminderTemplate.Body;
            }

            if (EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.Production)
            {
                //Don't do anything if the user doesn't have an email address;
                foreach (User submitter in submitters)
                {
                    SendEmailResult result = null;
                    // A user with no address gets a MissingAddress result and no email is sent.
                    if (string.IsNullOrEmpty(submitter.Email))
                    {
                        result = new SendEmailResult();
                        result.Status = SendEmailStatus.MissingAddress;
                        result.User = submitter;
                    }
                    else
                    {
                        // Fills both placeholders per recipient. Example: "Hi {USER_DISPLAY_NAME}"
                        // becomes the name from ParseDisplayName for that user's first and last
                        // name.
                        string body = bodyTemplate.Replace("{USER_DISPLAY_NAME}", User.ParseDisplayName(submitter.FirstName, submitter.LastName)).Replace("{USER_EMAIL}", submitter.Email);
                        result = EmailHelper.SendEmail(submitter.Email, subject, body);
                        result.User = submitter;
                    }

                    results.Add(result);
                }
            }
            else
            {
                // Outside production, one email goes to the test address: the unfilled template
                // followed by a "name (email)" line for each intended recipient.
                string body = bodyTemplate + "<br><br>";
                foreach (User submitter in submitters)
                {
                    body += string.Format("{0} ({1})<br>", User.ParseDisplayName(submitter.FirstName, submitter.LastName), submitter.Email);
                }

                EmailHelper.SendEmail(SystemSettings.Current.EmailTestAddress, subject, body);
            }

            return results;
        }

        /// <summary>
        /// A stored "ReviewerEmailBody" template takes priority over the embedded default.
        /// </summary>
        public string GetReminderToReviewersTemplate()
        {
            EmailTemplateRespository repo = new EmailTemplateRespository();
            EmailTemplate template = repo.GetByKey("ReviewerEmailBody");
            if (template == null)
            {
                System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                System.IO.StreamReader reader = new System.IO.StreamReader(thisExe.GetManifestResourceStream("SelfEvaluation.Plugins.Partners.EmailText.ReviewerEmailBody.html"));
                return reader.ReadToEnd();
            }
            else
            {
                return template.Text;
            }
        }
        /// <summary>
        /// Creates or updates the reviewer body template under its fixed key and commits.
        /// </summary>
        public void SaveReminderToReviewersTemplate(string bodyTemplateText)
        {
            using (UnitOfWork session = UnitOfWork.Start())
            {
                EmailTemplateRespository repo = new EmailTemplateRespository();
                EmailTemplate template = repo.GetByKey("ReviewerEmailBody");
                if (template == null)
                {
                    template = new EmailTemplate() { Key = "ReviewerEmailBody" };
                }
                template.Text = bodyTemplateText;
                repo.Save(template);

                session.Commit();
            }
        }
        /// <summary>
        /// Works like SendReminderToSubmitters, with the reviewer query, the reviewer subject
        /// resource and the "Reviewer" reminder template.
        /// </summary>
        public List<SendEmailResult> SendReminderToReviewers(User user, int? departmentId, int? divisionId, int? subdivisionId)
        {
            string bodyTemplateText = GetReminderToReviewersTemplate();
            List<SendEmailResult> results = new List<SendEmailResult>();

            UserRepository repo = new UserRepository();
            List<User> reviewers = repo.GetList(new ReviewerUsersWhoNeedReminderQuery(departmentId, divisionId, subdivisionId));
            // The requesting user comes first here too.
            reviewers.Insert(0, user);

            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.StreamReader reader = new System.IO.StreamReader(thisExe.GetManifestResourceStream("SelfEvaluation.Plugins.Partners.EmailText.ReviewerEmailSubject.txt"));
            string subject = reader.ReadToEnd();
            ReminderTemplate reminderTemplate = GetActiveReminderTemplate("Reviewer");
            if (reminderTemplate != null)
            {
                subject = reminderTemplate.Subject;
                bodyTemplateText = reminderTemplate.Body;
            }

            if (EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.Production)
            {
                //Don't do anything if the user doesn't have an email address;
                foreach (User reviewer in reviewers)
                {
                    SendEmailResult result = null;
                    // A reviewer with no address is reported as MissingAddress and gets no email.
                    if (string.IsNullOrEmpty(reviewer.Email))
                    {
                        result = new SendEmailResult();
                        result.Status = SendEmailStatus.MissingAddress;
                        result.User = reviewer;
                    }
                    else
                    {
                        string body = bodyTemplateText.Replace("{USER_DISPLAY_NAME}", User.ParseDisplayName(reviewer.FirstName, reviewer.LastName)).Replace("{USER_EMAIL}", reviewer.Email);
                        result = EmailHelper.SendEmail(reviewer.Email, subject, body);
                        result.User = reviewer;
                    }

                    results.Add(result);
                }
            }
            else
            {
                // Non-production digest to the test address; the results list stays empty.
                string body = bodyTemplateText + "<br><br>";
                foreach (User reviewer in reviewers)
                {
                    body += string.Format("{0} ({1})<br>", User.ParseDisplayName(reviewer.FirstName, reviewer.LastName), reviewer.Email);
                }

                EmailHelper.SendEmail(SystemSettings.Current.EmailTestAddress, subject, body);
            }

            return results;
        }

        #endregion


        #region -- Reports --

        /// <summary>
        /// Each report method passes its filter arguments to one query object and returns that
        /// query's list; the user argument is not passed on.
        /// </summary>
        public List<LookupListItem<int>> GetReportYearFilterValues(User user)
        {
            EntityRepository<LookupListItem<int>> repo = new EntityRepository<LookupListItem<int>>();
            List<LookupListItem<int>> returnValue = repo.GetList(new YearsForDelegateQueueYearsFilterQuery());
            return returnValue;
        }  
        /// <summary>
        /// reviewType is not passed to the query.
        /// </summary>
        public List<UserCountReportItem> GetUserCountReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, string reviewType)
        {
            EntityRepository<UserCountReportItem> repo = new EntityRepository<UserCountReportItem>();
            List<UserCountReportItem> returnValue = repo.GetList(new UserCountReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary));
            return returnValue;
        }
        public List<WorkflowProgressReportItem> GetWorkflowProgressReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, string reviewType, bool excludeSecondary, int year)
        {
            EntityRepository<WorkflowProgressReportItem> repo = new EntityRepository<WorkflowProgressReportItem>();
            List<WorkflowProgressReportItem> returnValue = repo.GetList(new WorkflowProgressReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary, year));
            return returnValue;
        }
        /// <summary>
        /// The department is required here, unlike the nullable filters in the other reports.
        /// </summary>
        public List<CustomReportItem> GetCustomReportItems(User user, int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<CustomReportQueryExpression> expressions)
        {
            EntityRepository<CustomReportItem> repo = new EntityRepository<CustomReportItem>();
            List<CustomReportItem> returnValue = repo.GetList(new CustomReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary, expressions));
            return returnValue;
        }
        /// <summary>
        /// formObjectIds picks which questions the query covers.
        /// </summary>
        public List<QuantifiableQuestionsReportItem> GetQuantifiableQuestionsReportItems(User user, int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<int> formObjectIds)
        {
            EntityRepository<QuantifiableQuestionsReportItem> repo = new EntityRepository<QuantifiableQuestionsReportItem>();
            List<QuantifiableQuestionsReportItem> returnValue = repo.GetList(new QuantifiableQuestionsReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary, formObjectIds));
            return returnValue; 
        }
        /// <summary>
        /// Covers one user for one year.
        /// </summary>
        public List<OppeIndividualReportItem> GetOppeIndividualReportItems(User user, int year, int userId)
        {
            EntityRepository<OppeIndividualReportItem> repo = new EntityRepository<OppeIndividualReportItem>();
            List<OppeIndividualReportItem> returnValue = repo.GetList(new Galrovia.Queries.OppeIndividualReportItemsQuery(year, userId));
            return returnValue;
        }
        public List<OppeGroupedReportItem> GetOppeGroupedReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, int year)
        {
            EntityRepository<OppeGroupedReportItem> repo = new EntityRepository<OppeGroupedReportItem>();
            List<OppeGroupedReportItem> returnValue = repo.GetList(new Galrovia.Queries.OppeGroupedReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary, year));
            return returnValue;
        }
        public List<TeachingHoursReportItem> GetTeachingHoursReportItems(User user, int? departmentId, int year)
        {
            EntityRepository<TeachingHoursReportItem> repo = new EntityRepository<TeachingHoursReportItem>();
            List<TeachingHoursReportItem> returnValue = repo.GetList(new Galrovia.Queries.TeachingHoursReportItemsQuery(departmentId, year));
            return returnValue;
        }

        #endregion
      
        #region -- Private Helpers --

        /// <summary>
        /// Saves an action with no target user and returns it.
        /// </summary>
        private WorkflowAction CreateWorkflowAction(Response response, User user, string description)
        {
            EntityRepository<WorkflowAction> repo = new EntityRepository<WorkflowAction>();
            WorkflowAction action = new WorkflowAction();
            action.Response = response;
            action.ActingUser = user;
            action.Action = description;
            action.Timestamp = DateTime.Now;
            repo.Save(action);
            return action;
        }
        /// <summary>
        /// Saves a task from fromUser to toUser, stamped with the current time.
        /// </summary>
        private WorkflowTask CreateWorkflowTask(Response response, User fromUser, User toUser, string description)
        {
            EntityRepository<WorkflowTask> repo = new EntityRepository<WorkflowTask>();
            WorkflowTask task = new WorkflowTask();
            task.Response = response;
            task.FromUser = fromUser;
            task.ToUser = toUser;
            task.Task = description;
            task.CreatedOn = DateTime.Now;
            repo.Save(task);
            return task;
        }
        /// <summary>
        /// Builds one chain. Position 1 is the user, position 2 is del, and each further step is
        /// the next delegate up, numbered by one each time. The walk ends when a delegate has no
        /// PrimaryDelegate, or when the lookup finds no user.
        /// </summary>
        private List<WorkflowStep> GetStepsForSinglePath(List<User> users, User user, Division division, Subdivision subdivision, User del, string workflowType)
        {
            List<WorkflowStep> returnValue = new List<WorkflowStep>();

            int position = 1;
            WorkflowStep step = new WorkflowStep();
            step.WorkflowUser = user;
            step.StepUser = user;
            step.WorkflowType = workflowType;
            step.Position = position;
            returnValue.Add(step);

            // Each pass adds del as a step and then chooses who comes next.
            while (del != null)
            {
                position++;
                WorkflowStep nextStep = new WorkflowStep();
                nextStep.WorkflowUser = user;
                nextStep.StepUser = del;
                nextStep.WorkflowType = workflowType;
                nextStep.Position = position;
                returnValue.Add(nextStep);

                // A delegate with only a primary delegate is followed through the users list, so a
                // missing Id ends the chain. When both delegates exist, the entity references are
                // used directly.
                if (del.PrimaryDelegate == null)
                {
                    //User has no delegates, return steps
                    del = null;
                }
                else if (del.PrimaryDelegate != null && del.SecondaryDelegate == null)
                {
                    //User has exactly one delegate, use it in the chain
                    del = users.FirstOrDefault(x => x.Id == del.PrimaryDelegate.Id);
                }
                else
                {
                    /* 
                     *  Primary & Secondary Delegates both exist, get the "closest" one in this order:
                     *      User.PrimaryDept + User.PrimaryDiv + User.PrimarySubdiv == Delegate.PrimaryDept + Delegate.PrimaryDiv + Delegate.PrimarySubdiv
                     *      User.PrimaryDept + User.PrimaryDiv + User.PrimarySubdiv == Delegate.SecondaryDept + Delegate.SecondaryDiv + Delegate.SecondarySubdiv
                     *      User.PrimaryDept + User.PrimaryDiv + User.PrimarySubdiv == Delegate.PrimaryDept + Delegate.PrimaryDiv
                     *      User.PrimaryDept + User.PrimaryDiv + User.PrimarySubdiv == Delegate.SecondaryDept + Delegate.SecondaryDiv
                     *      User.PrimaryDept + User.PrimaryDiv + User.PrimarySubdiv == Delegate.PrimaryDept
                     *      User.PrimaryDept + User.PrimaryDiv + User.PrimarySubdiv == Delegate.SecondaryDept
                     *      User.PrimaryDept == Delegate.PrimaryDept
                     *      User.PrimaryDept == Delegate.SecondaryDept
                     */
                    int primaryPrimaryMatch = GetUnitMatchLevel(user.Department, division, subdivision, del.PrimaryDelegate.Department, del.PrimaryDelegate.PrimaryDivision, del.PrimaryDelegate.PrimarySubdivision);
                    // Match levels run from 1 (same department, division and subdivision) to 4
                    // (different department); lower means closer. The user's department is
                    // compared with each candidate's Department on both of its paths.
                    int primarySecondaryMatch = GetUnitMatchLevel(user.Department, division, subdivision, del.PrimaryDelegate.Department, del.PrimaryDelegate.SecondaryDivision, del.PrimaryDelegate.SecondarySubdivision);
                    int secondaryPrimaryMatch = GetUnitMatchLevel(user.Department, division, subdivision, del.SecondaryDelegate.Department, del.SecondaryDelegate.PrimaryDivision, del.SecondaryDelegate.PrimarySubdivision);
                    int secondaryScondaryMatch = GetUnitMatchLevel(user.Department, division, subdivision, del.SecondaryDelegate.Department, del.SecondaryDelegate.SecondaryDivision, del.SecondaryDelegate.SecondarySubdivision);
                    // The primary delegate wins when either of its two paths is at least as close
                    // as both secondary paths, so ties go to primary. Example: primaryPrimary 3,
                    // primarySecondary 1, secondaryPrimary 2, secondarySecondary 2 selects the
                    // primary delegate through the second test.
                    if (primaryPrimaryMatch <= secondaryPrimaryMatch && primaryPrimaryMatch <= secondaryScondaryMatch)
                    {
                        del = del.PrimaryDelegate;
                    }
                    else if (primarySecondaryMatch <= secondaryPrimaryMatch && primarySecondaryMatch <= secondaryScondaryMatch)
                    {
                        del = del.PrimaryDelegate;
                    }
                    else
                    {
                        // The secondary delegate is chosen only when it is strictly closer than
                        // both primary paths.
                        del = del.SecondaryDelegate;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Compares two unit paths from the top down and returns the depth of agreement. A null at
        /// any level counts as a mismatch. Example: same department and division but a different
        /// subdivision returns 2.
        /// </summary>
        private int GetUnitMatchLevel(Department userDept, Division userDiv, Subdivision userSubdiv, Department otherDept, Division otherDiv, Subdivision otherSubdiv)
        {
            if (userDept != null && otherDept != null && userDept.Id == otherDept.Id)
            {
                if (userDiv != null && otherDiv != null && userDiv.Id == otherDiv.Id)
                {
                    if (userSubdiv != null && otherSubdiv != null && userSubdiv.Id == otherSubdiv.Id)
                    {
                        return 1;
                    }
                    return 2;
                }
                return 3;
            }
            return 4;
        }

        #endregion
    }
}
