/*
 * Queries and removes workflow records through the NHibernate session held by the base repository,
 * either created by default or passed in.
 */
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain.Entities;
using NHibernate.Criterion;
using NHibernate;

namespace SelfEvaluation.Domain.Repositories
{
    public class WorkflowTaskRepository : NHibernateRepository<WorkflowTask>
    {
        public WorkflowTaskRepository()
            : base()
        {
        }

        public WorkflowTaskRepository(ISession session)
            : base(session)
        {
        }

        /// <summary>
        /// Returns WorkflowSteps of the workflow owned by the user with the passed in user Id and of the passed in workflow type
        /// </summary>
        public List<WorkflowStep> GetWorkflowTasksForResponse(int ownerId, string workflowType)
        {
            // Both the owner and step user are join-fetched in the same query, so reading them
            // later needs no further loads; an owner with no steps of that type yields an empty
            // list.
            var workflowSteps = Session.CreateCriteria<WorkflowStep>()
                .Add(Restrictions.And(Restrictions.Eq("WorkflowUser.Id", ownerId), Restrictions.Eq("WorkflowType", workflowType)))
                .SetFetchMode("WorkflowUser", NHibernate.FetchMode.Join)
                .SetFetchMode("StepUser", NHibernate.FetchMode.Join)
                .List<WorkflowStep>();

            return workflowSteps.ToList();
        }

        public void DeleteWorkflowTasksForResponse(int responseId)
        {
            // The response id is bound as a named parameter, and UniqueResult is what executes the
            // delete.
            var q = Session.CreateSQLQuery("DELETE FROM WorkflowTasks WHERE ResponseId = :responseId")
                .SetParameter<int>("responseId", responseId)
                .UniqueResult();
        }
    }
}
