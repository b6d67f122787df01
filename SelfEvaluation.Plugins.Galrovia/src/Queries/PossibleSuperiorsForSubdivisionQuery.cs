/*
 * Lists users who can act as superior for a subdivision by combining five criteria with OR. These
 * are the department's chair, and a division chief or subdivision chief through either a primary
 * or a secondary assignment. Each criterion also requires CanBeLinkedUser. A user who meets
 * several criteria still appears once, because it is a single criteria query.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
    public class PossibleSuperiorsForSubdivisionQuery : IMultipleEntityQuery<User>
    {
        private int _departmentId;
        private int _divisionId;
        private int _subdivisionId;

        public PossibleSuperiorsForSubdivisionQuery(int departmentId, int divisionId, int subdivisionId)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
        }

        public List<User> Execute(ISession session)
        {
            // A department chair is a department member with no primary division.
            ICriterion departmentChair = Restrictions.And(Restrictions.And(Restrictions.Eq("Department.Id", _departmentId),
                Restrictions.IsNull("PrimaryDivision.Id")), Restrictions.Eq("CanBeLinkedUser", true));
            // Division chief by primary assignment: in the division with no primary subdivision.
            // UserType is not checked here.
            ICriterion divisionChief = Restrictions.And(Restrictions.And(Restrictions.Eq("PrimaryDivision.Id", _divisionId),
                Restrictions.IsNull("PrimarySubdivision.Id")), Restrictions.Eq("CanBeLinkedUser", true));
            // Through a secondary assignment, a user counts as division chief only when UserType
            // is exactly "Division Chief", in addition to being in the division with no secondary
            // subdivision.
            ICriterion divisionChiefSecondary = Restrictions.And(
                Restrictions.And(
                Restrictions.And(Restrictions.Eq("SecondaryDivision.Id", _divisionId), Restrictions.IsNull("SecondarySubdivision.Id")),
                Restrictions.Eq("UserType", "Division Chief")), Restrictions.Eq("CanBeLinkedUser", true));
            // Any linkable member of the subdivision counts, whether primary or secondary.
            ICriterion subdivisionChief = Restrictions.And(Restrictions.Eq("PrimarySubdivision.Id", _subdivisionId),
                Restrictions.Eq("CanBeLinkedUser", true));
            ICriterion subdivisionChiefSecondary = Restrictions.And(Restrictions.Eq("SecondarySubdivision.Id", _subdivisionId),
                Restrictions.Eq("CanBeLinkedUser", true));

            List<User> results = session.CreateCriteria<User>()
                .Add(Restrictions.Or(departmentChair, Restrictions.Or(Restrictions.Or(divisionChief, divisionChiefSecondary),
                Restrictions.Or(subdivisionChief, subdivisionChiefSecondary))))
                .List<User>().ToList<User>();

            return results != null ? results : new List<User>();
        }
    }
}
