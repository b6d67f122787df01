/*
 * Loads, through an NHibernate criteria query, every user flagged CanBeLinkedUser who sits at one
 * of three levels of the organisation: the given department with no primary division, the given
 * division with no primary subdivision, or the given subdivision itself.
 */
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using NHibernate;
using NHibernate.Criterion;
using System.Collections.Generic;
using System.Linq;

namespace SelfEvaluation.Plugins.Priraria.Queries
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
            // Each branch repeats the CanBeLinkedUser test, so a user without that flag is
            // excluded at every level.
            var crit1 = Restrictions.And(
                            Restrictions.And(Restrictions.Eq("Department.Id", _departmentId), Restrictions.IsNull("PrimaryDivision.Id")),
                            Restrictions.Eq("CanBeLinkedUser", true)
                        );

            var crit2 = Restrictions.And(
                            Restrictions.And(Restrictions.Eq("PrimaryDivision.Id", _divisionId), Restrictions.IsNull("PrimarySubdivision.Id")),
                            Restrictions.Eq("CanBeLinkedUser", true)
                        );

            var crit3 = Restrictions.And(
                            Restrictions.Eq("PrimarySubdivision.Id", _subdivisionId),
                            Restrictions.Eq("CanBeLinkedUser", true)
                        );

            // Or(crit1, Or(crit2, crit3)) accepts a user matching any branch; e.g. a user in the
            // given division with no primary subdivision matches crit2 even if their department
            // differs, because crit2 does not test the department.
            var list = session.CreateCriteria<User>()
                .Add(Restrictions.Or(crit1, Restrictions.Or(crit2, crit3)))
                .List<User>()
                .ToList();

            return list ?? new List<User>();
        }
    }
}
