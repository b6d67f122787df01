using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    // The intent of this query is to get a list of users that can be put into a department or division.
    // Any user with no division can be put into a department, or any user that has a home division can be put into a subdivision.
    // So if we're adding a division with 2 existing subdivisions, the user can be added if they have no department or have a
    // division that belongs to that department.
    public class PossibleSuperiorsForDivisionQuery : IMultipleEntityQuery<User>
    {
        private int _departmentId;
        private int _divisionId;

        /// <summary>
        /// The department and division ids are matched separately; this query does not check that
        /// the division belongs to the department.
        /// </summary>
        public PossibleSuperiorsForDivisionQuery(int departmentId, int divisionId)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
        }

        /// <summary>
        /// Returns users with CanBeLinkedUser set who either sit in the department with no primary
        /// division, or sit in the division with no primary subdivision.
        /// </summary>
        public List<User> Execute(ISession session)
        {
            ICriterion departmentWithNoDivisionCriterion =
                Restrictions.And(
                    Restrictions.And(Restrictions.Eq("Department.Id", _departmentId), Restrictions.IsNull("PrimaryDivision.Id")),
                    Restrictions.Eq("CanBeLinkedUser", true)
                );

            ICriterion divisionWithNoSubdivisionCriterion =
                Restrictions.And(
                    Restrictions.And(Restrictions.Eq("PrimaryDivision.Id", _divisionId), Restrictions.IsNull("PrimarySubdivision.Id")),
                    Restrictions.Eq("CanBeLinkedUser", true)
            );
            

            List<User> users =
                session.CreateCriteria<User>()
                    .Add(Restrictions.Or(departmentWithNoDivisionCriterion, divisionWithNoSubdivisionCriterion))
                    .List<User>()
                    .ToList();

            return users ?? new List<User>();
        }
    }
}
