/*
 * Reads and deletes WorkflowStep rows through the NHibernate session held by the base repository.
 * Each step links a workflow owner (WorkflowUser) to a step participant (StepUser). The queries
 * filter on one side or the other, and each join-fetches both users so they come back loaded by
 * the same query.
 */
#region Namespaces

using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;

#endregion

namespace SelfEvaluation.Domain.Repositories
{
    /// <summary>
    /// An IDataRepository implementation facilitating the WorkflowStep class.
    /// </summary>
    public class WorkflowStepRepository : NHibernateRepository<WorkflowStep>
    {
        #region Constructor

        public WorkflowStepRepository() : base() { }

        public WorkflowStepRepository(NHibernate.ISession session) : base(session) { }

        #endregion

        /// <summary>
        /// Both conditions must hold: the step belongs to ownerId and has exactly this workflow
        /// type.
        /// </summary>
        public List<WorkflowStep> GetWorkflowStepsForResponse(int ownerId, string workflowType)
        {
            List<WorkflowStep> workflowSteps = Session.CreateCriteria<WorkflowStep>()
            .Add(
                Restrictions.And(
                    Restrictions.Eq("WorkflowUser.Id", ownerId), 
                    Restrictions.Eq("WorkflowType", workflowType)
                )
            )
            .SetFetchMode("WorkflowUser", NHibernate.FetchMode.Join)
            .SetFetchMode("StepUser", NHibernate.FetchMode.Join)
            .List<WorkflowStep>().ToList();

            return workflowSteps;
        }

        public List<WorkflowStep> GetWorkflowStepsForUser(int userId)
        {
            List<WorkflowStep> workflowSteps = Session.CreateCriteria<WorkflowStep>()
            .Add(Restrictions.Eq("WorkflowUser.Id", userId))
            .SetFetchMode("WorkflowUser", NHibernate.FetchMode.Join)
            .SetFetchMode("StepUser", NHibernate.FetchMode.Join)
            .List<WorkflowStep>().ToList();

            return workflowSteps;
        }

        /// <summary>
        /// Unlike GetWorkflowStepsForUser, this filters on StepUser, so it finds steps where the
        /// user is the participant rather than the owner.
        /// </summary>
        public List<WorkflowStep> GetWorkflowStepsInvolvingUser(int userId) {
            List<WorkflowStep> workflowSteps = Session.CreateCriteria<WorkflowStep>()
                .Add(Restrictions.Eq("StepUser.Id", userId))
                .SetFetchMode("WorkflowUser", NHibernate.FetchMode.Join)
                .SetFetchMode("StepUser", NHibernate.FetchMode.Join)
                .List<WorkflowStep>().ToList();

            return workflowSteps;
        }

        public void DeleteAllForUser(int userId, string workflowType) 
        {
            // This is a plain SQL delete on the table, so WorkflowStep objects already loaded in
            // this session are neither updated nor evicted.
            var query = Session.CreateSQLQuery("DELETE FROM WorkflowSteps WHERE WorkflowUserId = :userId AND WorkflowType = :workflowType");
            query.SetParameter<int>("userId", userId);
            query.SetParameter<string>("workflowType", workflowType);
            // UniqueResult runs the statement; the delete returns no rows to use.
            query.UniqueResult();
        }
    }
}
