/*
 * The administration work a plugin supplies: listing possible superiors, rebuilding workflows and
 * moving tasks when a user changes, sending reminders to submitters or reviewers, and building
 * report rows. Each method except the superiors list takes the acting user first. Most methods
 * narrow by nullable department, division and subdivision ids, and several also take an
 * excludeSecondary flag.
 */
using System.Collections.Generic;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.ValueTypes;

namespace SelfEvaluation.Plugins
{
    public interface IAdministrationPlugin
    {
        List<User> GetPossibleSuperiors(int? departmentId, int? divisionId, int? subdivisionId, int? userId);
        void RebuildWorkflowsForUser(User userMakingChange, User userBeingChanged);
        void RebuildWorkflowsForSubordinates(User userMakingChange, User userBeingChanged);
        /// <summary>
        /// Takes the earlier primary delegate's id along with the changed user; this id is
        /// nullable.
        /// </summary>
        void ReassignWorkflowTasksOnPrimaryDelegateChange(User userMakingChange, User userBeingChanged, int? previousPrimaryDelegateId);
        List<SendEmailResult> SendReminderToSubmitters(User user, int? departmentId, int? divisionId, int? subdivisionId);
        List<SendEmailResult> SendReminderToReviewers(User user, int? departmentId, int? divisionId, int? subdivisionId);
        List<LookupListItem<int>> GetReportYearFilterValues(User user);
        List<UserCountReportItem> GetUserCountReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, string reviewType);
        List<WorkflowProgressReportItem> GetWorkflowProgressReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, string reviewType, bool excludeSecondary, int year);
        /// <summary>
        /// Unlike the other reports, the custom and quantifiable-question reports require a
        /// department id; division and subdivision stay optional.
        /// </summary>
        List<CustomReportItem> GetCustomReportItems(User user, int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<CustomReportQueryExpression> expressions);
        List<QuantifiableQuestionsReportItem> GetQuantifiableQuestionsReportItems(User user, int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<int> formObjectIds);
        /// <summary>
        /// Rows for one user in one year; the grouped report below covers a department, division or
        /// subdivision instead.
        /// </summary>
        List<OppeIndividualReportItem> GetOppeIndividualReportItems(User user, int year, int userId);
        List<OppeGroupedReportItem> GetOppeGroupedReportItems(User user, int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, int year);
        /// <summary>
        /// Only a department id narrows this report; it takes no division, subdivision or
        /// excludeSecondary.
        /// </summary>
        List<TeachingHoursReportItem> GetTeachingHoursReportItems(User user, int? departmentId, int year);
    }
}
