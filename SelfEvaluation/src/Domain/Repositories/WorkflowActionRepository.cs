/*
 * Loads every workflow action whose acting user has the given id, using an NHibernate criteria
 * query.
 */
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain.Entities;
using NHibernate.Transform;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain;
using NHibernate;
using NHibernate.Criterion;

namespace SelfEvaluation.Domain.Repositories
{
    public class WorkflowActionRepository : NHibernateRepository<WorkflowAction>
    {
        public List<WorkflowAction> WorkflowActionsFromUser(int userId)
        {
            // DistinctRootEntity removes repeated root entities from the result list, so each
            // matching action appears once.
            return Session.CreateCriteria<WorkflowAction>()
                .Add(Restrictions.Eq("ActingUser.Id", userId))
                .SetResultTransformer(Transformers.DistinctRootEntity)
                .List<WorkflowAction>().ToList();
        }
    }
}
