/*
 * Lists every user flagged CanBeLinkedUser as a possible superior. When a user id is given, that
 * user is excluded.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class PossibleSuperiorsForUserQuery : IMultipleEntityQuery<User>
    {
        private int? _userId;

        public PossibleSuperiorsForUserQuery(int? userId)
        {
            _userId = userId;
        }

        public List<User> Execute(ISession session)
        {
            ICriterion criterion = null;

            // With a null id there is no user to exclude, so only the CanBeLinkedUser test
            // applies.
            if (_userId.HasValue)
            {
                criterion = Restrictions.And(Restrictions.Not(Restrictions.Eq("Id", _userId)), Restrictions.Eq("CanBeLinkedUser", true));
            }
            else
            {
                criterion = Restrictions.Eq("CanBeLinkedUser", true);
            }

            List<User> users =
                session.CreateCriteria<User>()
                    .Add(criterion)
                    .List<User>()
                    .ToList();

            return users ?? new List<User>();
        }
    }
}
