/*
 * Supplies the administration operations for the self-evaluation setup: it lists candidate
 * superiors for a unit, rebuilds approval chains, moves open responses and tasks when reporting
 * lines change, sends reminder emails and fetches report rows. GetStepsForSinglePath builds each
 * approval chain by walking from a user through delegates. When a delegate has two superiors, it
 * uses GetUnitMatchLevel to choose between them. The two rebuild methods delete a user's stored
 * steps for a workflow type, save the new chain and then move the open responses that are past a
 * given step, all in one unit of work committed at the end. The task reassignment method issues
 * one command per task. The reminder and report methods do not call the workflow methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Plugins.Galrovia.Queries;
using SelfEvaluation.Domain.ValueTypes;
using System.Net.Mail;
using SelfEvaluation.Configuration;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Commands;

namespace SelfEvaluation.Plugins.Galrovia
{
    public class AdministrationPlugin : IAdministrationPlugin
    {
        #region Form Management

        /// <summary>
        /// Picks the narrowest unit given: a subdivision id wins over a division id, and a division
        /// id wins over a department id. The narrower branches read departmentId.Value (and
        /// divisionId.Value for subdivisions), so passing a subdivision without its division and
        /// department throws InvalidOperationException. With no ids at all, no query runs.
        /// </summary>
        public List<User> GetPossibleSuperiors(int? departmentId, int? divisionId, int? subdivisionId, int? userId)
        {
            var userRepo = new UserRepository();

            List<User> users = null;

            if (subdivisionId.HasValue)
            {
                users = userRepo.GetList(new PossibleSuperiorsForSubdivisionQuery(departmentId.Value, divisionId.Value, subdivisionId.Value));
            }
            else if (divisionId.HasValue)
            {
                users = userRepo.GetList(new PossibleSuperiorsForDivisionQuery(departmentId.Value, divisionId.Value));
            }
            else if (departmentId.HasValue)
            {
                users = userRepo.GetList(new PossibleSuperiorsForDepartmentQuery(departmentId.Value));
            }

            // Returns an empty list rather than null when no id was given or when the repository
            // returned null.
            return users ?? new List<User>();
        }

        #endregion

        /// <summary>
        /// Regenerates one user's primary and secondary approval chains and moves that user's open
        /// responses onto them. Both workflow types are deleted up front. A type whose delegate is
        /// null therefore ends with no stored steps, and its responses are left untouched.
        /// </summary>
        public void RebuildWorkflowsForUser(User userMakingChange, User userBeingChanged)
        {
            using (var uow = UnitOfWork.Start())
            {
                var userRepo = new UserRepository();
                var responseRepo = new ResponseRepository();
                var workflowStepRepo = new WorkflowStepRepository();
                var workflowActionRepo = new WorkflowActionRepository();

                // All users are loaded once, so GetStepsForSinglePath can resolve each next
                // delegate in memory while walking the chain.
                List<User> users = userRepo.GetAll();
                List<WorkflowStep> existingSteps = workflowStepRepo.GetWorkflowStepsForUser(userBeingChanged.Id);
                List<Response> userResponses = responseRepo.GetResponsesForUser(userBeingChanged.Id);

                // Old steps are removed before the new ones are saved, so the saved chain replaces
                // the old one instead of being added beside it.
                workflowStepRepo.DeleteAllForUser(userBeingChanged.Id, "Primary");
                workflowStepRepo.DeleteAllForUser(userBeingChanged.Id, "Secondary");

                List<WorkflowStep> newSteps;
                List<Response> responsesToUpdate;

                if (userBeingChanged.PrimaryDelegate != null)
                {
                    newSteps = GetStepsForSinglePath(users, userBeingChanged, userBeingChanged.PrimaryDivision, userBeingChanged.PrimarySubdivision, userBeingChanged.PrimaryDelegate, "Primary");
                    // Only open responses already beyond the submitter's own step (position 1) are
                    // moved. Responses still with the submitter, and completed ones, keep their
                    // position.
                    responsesToUpdate = userResponses.Where(x => x.ResponseType == "Primary" && x.Status != "Completed" && x.WorkflowPosition > 1).ToList();

                    foreach (var newStep in newSteps)
                    {
                        workflowStepRepo.Save(newStep);
                    }

                    foreach (var response in responsesToUpdate)
                    {
                        // Every moved response goes to the first step after position 1 whose user
                        // is not excluded. Example: steps are 1 the user, 2 a delegate with
                        // ExcludeFromWorkflow set, 3 a division chief; this gives position 3. If
                        // every later step is excluded, the position stays as it was, but the
                        // response is still saved.
                        var newPosition = newSteps.FirstOrDefault(x => x.Position > 1 && !x.StepUser.ExcludeFromWorkflow);
                        if (newPosition != null) response.WorkflowPosition = newPosition.Position;
                        responseRepo.Save(response);
                    }
                }

                if (userBeingChanged.SecondaryDelegate != null)
                {
                    newSteps = GetStepsForSinglePath(users, userBeingChanged, userBeingChanged.SecondaryDivision, userBeingChanged.SecondarySubdivision, userBeingChanged.SecondaryDelegate, "Secondary");
                    responsesToUpdate = userResponses.Where(x => x.ResponseType == "Secondary" && x.Status != "Completed" && x.WorkflowPosition > 1).ToList();

                    foreach (var newStep in newSteps)
                    {
                        workflowStepRepo.Save(newStep);
                    }

                    foreach (var response in responsesToUpdate)
                    {
                        var newPosition = newSteps.FirstOrDefault(x => x.Position > 1 && !x.StepUser.ExcludeFromWorkflow);
                        if (newPosition != null) response.WorkflowPosition = newPosition.Position;
                        responseRepo.Save(response);
                    }
                }

                // Both workflow types are committed together in this single unit of work.
                uow.Commit();
            }
        }

        /// <summary>
        /// Rebuilds the chains of every other user whose stored steps include userBeingChanged, for
        /// use after that user's place in the hierarchy changes. Open responses that had already
        /// passed the changed user are moved to the first non-excluded step after that user's
        /// position in the rebuilt chain. Each move is logged as an 'Approve Response' action by
        /// userBeingChanged.
        /// </summary>
        public void RebuildWorkflowsForSubordinates(User userMakingChange, User userBeingChanged)
        {
            using (var uow = UnitOfWork.Start())
            {
                var userRepo = new UserRepository();
                var responseRepo = new ResponseRepository();
                var workflowStepRepo = new WorkflowStepRepository();
                var workflowActionRepo = new WorkflowActionRepository();

                // Steps where the changed user is the submitter are dropped. What remains are
                // steps in other users' chains where the changed user is an approver, one step per
                // chain.
                List<WorkflowStep> steps = workflowStepRepo.GetWorkflowStepsInvolvingUser(userBeingChanged.Id).Where(x => x.WorkflowUser.Id != userBeingChanged.Id).ToList();
                List<User> users = userRepo.GetAll();

                foreach (var step in steps)
                {
                    // Only open responses of the same workflow type as the step are reconsidered,
                    // so a primary step never triggers a rebuild of the secondary chain.
                    List<Response> userResponses = responseRepo.GetResponsesForUser(step.WorkflowUser.Id).Where(x => x.Status != "Completed" && x.ResponseType == step.WorkflowType).ToList();

                    foreach (var response in userResponses)
                    {
                        // The submitter's User object from the full list supplies the delegates
                        // and units used for the rebuild.
                        var user = users.FirstOrDefault(x => x.Id == response.User.Id);
                        var newSteps = new List<WorkflowStep>();

                        if (response.ResponseType == "Primary")
                        {
                            // The chain is deleted and saved again for each open response. When a
                            // submitter has several, the stored chain is the one from the last
                            // rebuild.
                            workflowStepRepo.DeleteAllForUser(user.Id, "Primary");
                            newSteps = GetStepsForSinglePath(users, user, user.PrimaryDivision, user.PrimarySubdivision, user.PrimaryDelegate, "Primary");
                        }
                        else if (response.ResponseType == "Secondary")
                        {
                            workflowStepRepo.DeleteAllForUser(user.Id, "Secondary");
                            newSteps = GetStepsForSinglePath(users, user, user.SecondaryDivision, user.SecondarySubdivision, user.SecondaryDelegate, "Secondary");
                        }

                        foreach (var newStep in newSteps)
                        {
                            workflowStepRepo.Save(newStep);
                        }

                        // Responses at or before the changed user's old position are still waiting
                        // for that user and are not moved.
                        if (response.WorkflowPosition > step.Position)
                        {
                            // If the changed user no longer appears in the rebuilt chain, or no
                            // non-excluded step follows them, the response keeps its position; the
                            // new steps were already saved above. Example: the response is at 3
                            // and the old step was at 2. The new chain puts the user at 2, an
                            // excluded user at 3 and a chief at 4, so the response moves to 4.
                            var newUserStep = newSteps.FirstOrDefault(x => x.StepUser.Id == userBeingChanged.Id);
                            var oldPositionStep = newUserStep == null ? null : newSteps.FirstOrDefault(x => x.Position > newUserStep.Position && !x.StepUser.ExcludeFromWorkflow);
                            if (oldPositionStep == null) continue;

                            response.WorkflowPosition = oldPositionStep.Position;
                            responseRepo.Save(response);

                            // The action names the new step's user as target and is stamped with
                            // local time.
                            var action = new WorkflowAction();
                            action.Response = response;
                            action.ActingUser = userBeingChanged;
                            action.TargetUser = oldPositionStep.StepUser;
                            action.Action = "Approve Response";
                            action.Timestamp = DateTime.Now;
                            workflowActionRepo.Save(action);
                        }
                    }
                }

                uow.Commit();
            }
        }

        /// <summary>
        /// For each open response submitted by a user in the descendants list, finds its active
        /// task. When that task's recipient is outside the list, the task is reassigned to the
        /// first superior after the changed user who is not excluded from workflow. Reassignment
        /// goes through a command rather than a repository save, and no unit of work is opened
        /// here.
        /// </summary>
        public void ReassignWorkflowTasksOnPrimaryDelegateChange(User userMakingChange, User userBeingChanged, int? previousPrimaryDelegateId)
        {
            var userRepo = new EntityRepository<User>();
            var responseRepo = new EntityRepository<Response>();
            var workflowTaskRepo = new EntityRepository<WorkflowTask>();

            // Both lists come from queries keyed on the changed user. The superiors list is
            // searched by position, so the order the query returns decides who is chosen next.
            var ancestors = userRepo.GetList(new UserByIdAndSuperiorsQuery(userBeingChanged.Id));
            var descendants = userRepo.GetList(new UserByIdAndSubordinatesQuery(userBeingChanged.Id));

            foreach (var user in descendants)
            {
                var userResponses = responseRepo.GetList(new ResponsesFromUserQuery(user.Id));
                var activeResponses = userResponses.Where(x => x.Status != "Completed").ToList();
                foreach (var response in activeResponses)
                {
                    var activeTask = workflowTaskRepo.GetOne(new ActiveWorkflowTaskForResponseQuery(response.Id));
                    if (activeTask != null)
                    {
                        // Despite the variable's name, this checks the descendants list: tasks
                        // already held by someone in it are left where they are.
                        var taskIsAssignedToAncestor = descendants.Exists(userToCheck => userToCheck.Id == activeTask.ToUser.Id);
                        if (!taskIsAssignedToAncestor)
                        {
                            // Example: ancestors [A, changed user, B excluded, C] gives foundIndex
                            // 1 and startIndex 2; B is skipped and the task goes to C. If the
                            // changed user is missing, startIndex equals Count and nothing is
                            // reassigned. The same happens when every later superior is excluded.
                            int foundIndex = ancestors.FindIndex(x => x.Id == userBeingChanged.Id);
                            int startIndex = foundIndex >= 0 ? foundIndex + 1 : ancestors.Count;

                            while (startIndex < ancestors.Count && ancestors[startIndex].ExcludeFromWorkflow)
                            {
                                startIndex++;
                            }

                            if (startIndex < ancestors.Count)
                            {
                                CommandExecutor.Execute(new ReassignActiveWorkflowTaskForResponseCommand(response.Id, userMakingChange.Id, ancestors[startIndex].Id));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emails the submitter reminder to the requesting user and then to every user the query
        /// returns. Outside the live environment, one message goes to the configured test address
        /// instead, listing each intended recipient, and the returned list is empty.
        /// </summary>
        public List<SendEmailResult> SendReminderToSubmitters(User user, int? departmentId, int? divisionId, int? subdivisionId)
        {
            var sendEmailResults = new List<SendEmailResult>();
            var userRepository = new UserRepository();

            var users = userRepository.GetList(new SubmitterUsersWhoNeedReminderQuery(departmentId, divisionId, subdivisionId));
            // The requesting user is placed first, so they receive the same message or, in test
            // mode, are listed first in it.
            users.Insert(0, user);

            string subject = FileHelper.ReadStringFromFile("~/EmailText/SubmitterEmailSubject.txt");
            string body = FileHelper.ReadStringFromFile("~/EmailText/SubmitterEmailBody.html");

            // In live mode each recipient gets a result entry. It carries the MissingEmailAddress
            // status when Email is null or empty, otherwise whatever EmailHelper.SendEmail
            // returns, and is tagged with the user.
            if (EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.Live)
            {
                foreach (User curUser in users)
                {
                    SendEmailResult sendEmailResult = null;

                    if (string.IsNullOrEmpty(curUser.Email))
                    {
                        sendEmailResult = new SendEmailResult();
                        sendEmailResult.Status = SendEmailStatus.MissingEmailAddress;
                        sendEmailResult.User = curUser;
                    }
                    else
                    {
                        sendEmailResult = EmailHelper.SendEmail(curUser.Email, subject, body);
                        sendEmailResult.User = curUser;
                    }

                    sendEmailResults.Add(sendEmailResult);
                }
            }
            else
            {
                // The recipient list is appended to the HTML body so a tester can see who would
                // have been mailed. No SendEmailResult is produced in this branch.
                body += "<br><br>";

                foreach (var curUser in users)
                {
                    body += string.Format("{0} ({1})<br>", User.ParseDisplayName(curUser.FirstName, curUser.LastName), curUser.Email);
                }

                EmailHelper.SendEmail(SystemSettings.Current.EmailTestAddress, subject, body);
            }

            return sendEmailResults;
        }

        /// <summary>
        /// Same flow as SendReminderToSubmitters, but with the reviewer query and the reviewer
        /// subject and body files.
        /// </summary>
        public List<SendEmailResult> SendReminderToReviewers(User user, int? departmentId, int? divisionId, int? subdivisionId)
        {
            var sendEmailResults = new List<SendEmailResult>();
            var userRepository = new UserRepository();

            var users = userRepository.GetList(new ReviewerUsersWhoNeedReminderQuery(departmentId, divisionId, subdivisionId));
            users.Insert(0, user);

            string subject = FileHelper.ReadStringFromFile("~/EmailText/ReviewerEmailSubject.txt");
            string body = FileHelper.ReadStringFromFile("~/EmailText/ReviewerEmailBody.html");

            if (EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.Live)
            {
                foreach (User curUser in users)
                {
                    SendEmailResult sendEmailResult = null;

                    if (string.IsNullOrEmpty(curUser.Email))
                    {
                        sendEmailResult = new SendEmailResult();
                        sendEmailResult.Status = SendEmailStatus.MissingEmailAddress;
                        sendEmailResult.User = curUser;
                    }
                    else
                    {
                        sendEmailResult = EmailHelper.SendEmail(curUser.Email, subject, body);
                        sendEmailResult.User = curUser;
                    }

                    sendEmailResults.Add(sendEmailResult);
                }
            }
            else
            {
                body += "<br><br>";

                foreach (var curUser in users)
                {
                    body += string.Format("{0} ({1})<br>", User.ParseDisplayName(curUser.FirstName, curUser.LastName), curUser.Email);
                }

                EmailHelper.SendEmail(SystemSettings.Current.EmailTestAddress, subject, body);
            }

            return sendEmailResults;
        }

        #region Reporting

        /// <summary>
        /// Each reporting method wraps its filter arguments in a query object and returns the
        /// repository's list unchanged.
        /// </summary>
        public List<LookupListItem<int>> GetReportYearFilterValues(User user)
        {
            var yearRepo = new EntityRepository<LookupListItem<int>>();
            var years = yearRepo.GetList(new YearsForDelegateQueueYearsFilterQuery());
            return years;
        }

        public List<UserCountReportItem> GetUserCountReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, string reviewType)
        {
            var repo = new EntityRepository<UserCountReportItem>();
            var list = repo.GetList(new UserCountReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary));
            return list;
        }

        public List<WorkflowProgressReportItem> GetWorkflowProgressReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, string reviewType, bool excludeSecondary, int year)
        {
            var repo = new EntityRepository<WorkflowProgressReportItem>();
            // The query constructor takes excludeSecondary before year, unlike this method's
            // parameter order.
            var list = repo.GetList(new WorkflowProgressReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary, year));
            return list;
        }

        public List<CustomReportItem> GetCustomReportItems(User user, int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<CustomReportQueryExpression> expressions)
        {
            var repo = new EntityRepository<CustomReportItem>();
            var list = repo.GetList(new CustomReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary, expressions));
            return list;
        }

        public List<QuantifiableQuestionsReportItem> GetQuantifiableQuestionsReportItems(User user, int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<int> formObjectIds)
        {
            var repo = new EntityRepository<QuantifiableQuestionsReportItem>();
            var list = repo.GetList(new Partners.Queries.QuantifiableQuestionsReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary, formObjectIds));
            return list;
        }

        public List<OppeIndividualReportItem> GetOppeIndividualReportItems(User user, int year, int userId)
        {
            var repo = new EntityRepository<OppeIndividualReportItem>();
            var list = repo.GetList(new OppeIndividualReportItemsQuery(year, userId));
            return list;
        }

        public List<OppeGroupedReportItem> GetOppeGroupedReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, int year)
        {
            var repo = new EntityRepository<OppeGroupedReportItem>();
            var list = repo.GetList(new OppeGroupedReportItemsQuery(departmentId, divisionId, subdivisionId, excludeSecondary, year));
            return list;
        }

        public List<TeachingHoursReportItem> GetTeachingHoursReportItems(User user, int? departmentId, int year)
        {
            var repo = new EntityRepository<TeachingHoursReportItem>();
            var list = repo.GetList(new TeachingHoursReportItemsQuery(departmentId, year));
            return list;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds an action with no target user, stamps it with local time, saves it at once and
        /// returns the saved instance.
        /// </summary>
        private WorkflowAction CreateWorkflowAction(Response response, User user, string description)
        {
            var workflowRepo = new EntityRepository<WorkflowAction>();
            var action = new WorkflowAction();
            action.Response = response;
            action.ActingUser = user;
            action.Action = description;
            action.Timestamp = DateTime.Now;
            workflowRepo.Save(action);
            return action;
        }

        /// <summary>
        /// Creates a task from one user to another, stamps it with local time, saves it at once and
        /// returns it.
        /// </summary>
        private WorkflowTask CreateWorkflowTask(Response response, User fromUser, User toUser, string description)
        {
            var workflowRepo = new EntityRepository<WorkflowTask>();
            var task = new WorkflowTask();
            task.Response = response;
            task.FromUser = fromUser;
            task.ToUser = toUser;
            task.Task = description;
            task.CreatedOn = DateTime.Now;
            workflowRepo.Save(task);
            return task;
        }

        /// <summary>
        /// Builds an ordered approval chain. Position 1 is the submitter, followed by each delegate
        /// in turn with positions counting up, until a delegate without a primary delegate is
        /// reached. Every step records user as the workflow owner and workflowType as the chain
        /// type. division and subdivision are the submitter's units for this chain type; they are
        /// only used to score candidates when a delegate has two superiors.
        /// </summary>
        private List<WorkflowStep> GetStepsForSinglePath(List<User> users, User user, Division division, Subdivision subdivision, User del, string workflowType)
        {
            var steps = new List<WorkflowStep>();
            int stepPosition = 1;

            var currentStep = new WorkflowStep();
            currentStep.WorkflowUser = user;
            currentStep.StepUser = user;
            currentStep.WorkflowType = workflowType;
            currentStep.Position = stepPosition;
            steps.Add(currentStep);

            while (del != null)
            {
                stepPosition++;

                currentStep = new WorkflowStep();
                currentStep.WorkflowUser = user;
                currentStep.StepUser = del;
                currentStep.WorkflowType = workflowType;
                currentStep.Position = stepPosition;
                steps.Add(currentStep);

                if (del.PrimaryDelegate == null)
                {
                    // the delegate does not have a primary, so we reached to end of the chain
                    del = null;
                }
                else if (del.PrimaryDelegate != null && del.SecondaryDelegate == null)
                {
                    // the delegate has an primary, but not a secondary, so we continue with it
                    del = users.FirstOrDefault(x => x.Id == del.PrimaryDelegate.Id);
                }
                else
                {
                    // this delegate has both a primary and a secondary, so we'll follow whichever one has a better 
                    // match for division/subdivision and in the event of a tie we'll take the primary

                    int user_to_primary_matchlevel = this.GetUnitMatchLevel(user.Department, division, subdivision, del.PrimaryDelegate.Department, del.PrimaryDelegate.PrimaryDivision, del.PrimaryDelegate.PrimarySubdivision);
                    // Each candidate superior is scored on both of its units, giving four scores
                    // in all; lower scores mean a closer match to the submitter's units.
                    int user_to_secondary_matchLevel = this.GetUnitMatchLevel(user.Department, division, subdivision, del.PrimaryDelegate.Department, del.PrimaryDelegate.SecondaryDivision, del.PrimaryDelegate.SecondarySubdivision);
                    int delegate_to_primary_matchLevel = this.GetUnitMatchLevel(user.Department, division, subdivision, del.SecondaryDelegate.Department, del.SecondaryDelegate.PrimaryDivision, del.SecondaryDelegate.PrimarySubdivision);
                    int delegate_to_secondary_matchLevel = this.GetUnitMatchLevel(user.Department, division, subdivision, del.SecondaryDelegate.Department, del.SecondaryDelegate.SecondaryDivision, del.SecondaryDelegate.SecondarySubdivision);

                    // The secondary delegate is chosen only when its better score is strictly
                    // lower than both of the primary delegate's scores; any tie keeps the primary.
                    // Example: primary scores 2 and 3 against secondary scores 1 and 4 picks the
                    // secondary. Primary 1 against secondary 1 picks the primary.
                    if (user_to_primary_matchlevel <= delegate_to_primary_matchLevel && user_to_primary_matchlevel <= delegate_to_secondary_matchLevel)
                    {
                        del = del.PrimaryDelegate;
                    }
                    else if (user_to_secondary_matchLevel <= delegate_to_primary_matchLevel && user_to_secondary_matchLevel <= delegate_to_secondary_matchLevel)
                    {
                        del = del.PrimaryDelegate;
                    }
                    else
                    {
                        del = del.SecondaryDelegate;
                    }
                }
            }

            return steps;
        }

        /// <summary>
        /// This method determines if two sets of departent/division/subdivision IDs majorly match, minorly match, or do not match
        /// It returns an integer that corresponds to a number 1-4
        ///     1: departments match, divisions match, subdivisions match
        ///     2: department match, division match, subdivision no match
        ///     3: department match, division no match, subdivision no match
        ///     4: department no match, division no match, subdivision no match
        /// </summary>
        private int GetUnitMatchLevel(Department userDept, Division userDiv, Subdivision userSubdiv, Department otherDept, Division otherDiv, Subdivision otherSubdiv)
        {
            // A null unit on either side counts as a mismatch at that level, and lower levels are
            // checked only after a higher one matches. Example: same department with both
            // divisions null gives 3; same department and division with both subdivisions null
            // gives 2.
            if (userDept != null && otherDept != null && userDept.Id == otherDept.Id)
            {
                if (userDiv != null && otherDiv != null && userDiv.Id == otherDiv.Id)
                {
                    if (userSubdiv != null && otherSubdiv != null && userSubdiv.Id == otherSubdiv.Id)
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
                else
                {
                    return 3;
                }
            }
            else
            {
                return 4;
            }
        }

        #endregion
    }
}
