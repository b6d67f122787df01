/*
 * Reads Response entities through NHibernate criteria queries, building on NHibernateRepository
 * and its Session. Most lookups join-fetch User and Evaluation so that those associations load in
 * the same query as the response.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Repositories
{
    public class ResponseRepository : NHibernateRepository<Response>
    {
        public ResponseRepository() : base() { }

        public ResponseRepository(ISession session) : base(session) { }

        public override Response GetById(int id)
        {
            // UniqueResult returns null when no response has the id.
            return Session.CreateCriteria<Response>()
                .Add(Restrictions.Eq("Id", id))
                .SetFetchMode("User", FetchMode.Eager)
                .SetFetchMode("Evaluation", FetchMode.Eager)
                .UniqueResult<Response>();
        }

        public List<Response> GetByIds(int[] ids)
        {
            // The ids are matched with SQL IN, so ids with no matching response are simply absent
            // from the result.
            return Session.CreateCriteria<Response>()
                .Add(Restrictions.In("Id", ids))
                .SetFetchMode("User", FetchMode.Eager)
                .SetFetchMode("Evaluation", FetchMode.Eager)
                .SetResultTransformer(new DistinctRootEntityResultTransformer())
                .List<Response>()
                .ToList();
        }

        public List<Response> GetResponsesForUser(int userId)
        {
            return Session.CreateCriteria<Response>()
                .Add(Restrictions.Eq("User.Id", userId))
                .SetFetchMode("User", FetchMode.Eager)
                .SetFetchMode("Evaluation", FetchMode.Eager)
                .SetResultTransformer(new DistinctRootEntityResultTransformer())
                .List<Response>()
                .ToList();
        }

        public List<Response> GetResponsesForEvaluation(int evaluationId)
        {
            // Only User is fetched here, with no distinct transformer, so Evaluation is not loaded
            // by this query.
            return Session.CreateCriteria<Response>()
                .Add(Restrictions.Eq("Evaluation.Id", evaluationId))
                .SetFetchMode("User", FetchMode.Eager)
                .List<Response>()
                .ToList();
        }
    }
}
