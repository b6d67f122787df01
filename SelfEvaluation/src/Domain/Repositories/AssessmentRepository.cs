/*
 * Reads Assessment entities through NHibernate criteria queries, filtered by the ids of the
 * associated User and Response. Every query applies DistinctRootEntity, so rows multiplied by
 * joined fetches come back as one Assessment each.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using NHibernate;
using SelfEvaluation.Domain.Entities;
using NHibernate.SqlCommand;
using NHibernate.Transform;

namespace SelfEvaluation.Domain.Repositories
{
    public class AssessmentRepository : NHibernateRepository<Assessment>
    {
        public List<Assessment> GetAssessmentsFromUser(int userId)
        {
            return Session.CreateCriteria<Assessment>()
                .Add(Restrictions.Eq("User.Id", userId))

                .SetResultTransformer(Transformers.DistinctRootEntity)
                .List<Assessment>().ToList();
        }

        /// <summary>
        /// Eagerly joins Response and User so both load with the assessment. UniqueResult returns
        /// null when nothing matches and throws when more than one distinct assessment does, so a
        /// response may hold at most one assessment per user.
        /// </summary>
        public Assessment GetAssessmentOfResponseFromUser(int responseId, int userId)
        {
            return Session.CreateCriteria<Assessment>()
                .Add(Restrictions.Eq("Response.Id", responseId))
                .Add(Restrictions.Eq("User.Id", userId))
                .SetFetchMode("Response", FetchMode.Join)
                .SetFetchMode("User", FetchMode.Join)
                .SetResultTransformer(Transformers.DistinctRootEntity)
                .UniqueResult<Assessment>();
        }

        /// <summary>
        /// Same joins, but returns every user's assessment of the response; an unknown id gives an
        /// empty list.
        /// </summary>
        public List<Assessment> GetAssessmentsOfResponse(int responseId)
        {
            return Session.CreateCriteria<Assessment>()
                .Add(Restrictions.Eq("Response.Id", responseId))
                .SetFetchMode("Response", FetchMode.Join)
                .SetFetchMode("User", FetchMode.Join)
                .SetResultTransformer(Transformers.DistinctRootEntity)
                .List<Assessment>().ToList();
        }
    }
}
