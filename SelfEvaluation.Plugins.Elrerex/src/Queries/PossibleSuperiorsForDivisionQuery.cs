/*
 * Lists users with CanBeLinkedUser set who may act as superiors for a division. These are
 * department-level users, meaning users in the given department with no primary division, together
 * with users whose primary division is the given one and who have no primary subdivision. Both
 * groups come from a single NHibernate Criteria query that ORs the two conditions.
 */
using System.Linq;
using System.Collections.Generic;
using NHibernate.Event;
using NHibernate;
using NHibernate.Linq;
using SelfEvaluation.Plugins.Elrerex.Helpers;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Elrerex.Queries
{
    public class PossibleSuperiorsForDivisionQuery : SelfEvaluation.Domain.Queries.IMultipleEntityQuery<User>
    {
        private int _departmentId;
        private int _divisionId;
        public PossibleSuperiorsForDivisionQuery(int departmentId, int divisionId)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
        }

        public List<SelfEvaluation.Domain.Entities.User> Execute(ISession session)
        {

            // The department branch does not look at the division id. With departmentId 3 and
            // divisionId 12, it matches any linkable user of department 3 who has no primary
            // division.
            ICriterion c1 = Restrictions.And(Restrictions.And(
                                                Restrictions.Eq("Department.Id", _departmentId),
                                                Restrictions.IsNull("PrimaryDivision.Id")
                                            ), Restrictions.Eq("CanBeLinkedUser", true));
            ICriterion c2 = Restrictions.And(Restrictions.And(
                                                Restrictions.Eq("PrimaryDivision.Id", _divisionId),
                                                Restrictions.IsNull("PrimarySubdivision.Id")
                                            ), Restrictions.Eq("CanBeLinkedUser", true));

            List<User> users = session.CreateCriteria<User>()
                .Add(Restrictions.Or(c1, c2)).List<User>().ToList();

            return (users != null) ? users : new List<User>();
        }

    }
}
