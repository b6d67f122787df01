/*
 * Loads, through an NHibernate criteria query, every user flagged as linkable, leaving out the
 * given user when an id is supplied, and returns them as a list.
 */
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using NHibernate;
using NHibernate.Criterion;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
    public class PossibleSuperiorsForUserQuery : IMultipleEntityQuery<User>
    {
        private int? _userId;

        public PossibleSuperiorsForUserQuery(int? userId)
        {
            _userId = userId;
        }

        public List<Domain.Entities.User> Execute(ISession session)
        {
            List<User> result;

            ICriterion searchCriterion = null;

            if (_userId.HasValue)
            {
                // Excludes the user themselves, so with id 5 only linkable users other than 5 are
                // returned.
                searchCriterion = Restrictions.And(Restrictions.Not(Restrictions.Eq("Id", _userId)), Restrictions.Eq("CanBeLinkedUser", true));
            }
            else
            {
                // With no id, no user is excluded.
                searchCriterion = Restrictions.Eq("CanBeLinkedUser", true);
            }

            // The query runs here, and its results are copied into a list.
            result = session.CreateCriteria<User>().Add(searchCriterion).List<User>().ToList();

            if (result == null)
            {
                result = new List<User>();
            }

            return result;
        }
    }
}
