using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    /// <summary>
    /// List all users that can be linked and have the appropriate department/division/subdivision location.
    /// </summary>
    public class PossibleSuperiorsForSubdivisionQuery : IMultipleEntityQuery<User>
    {
        private int _departmentId;
        private int _divisionId;
        private int _subdivisionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="PossibleSuperiorsForSubdivisionQuery"/> class.
        /// </summary>
        /// <param name="departmentId">Department Id</param>
        /// <param name="divisionId">Division Id</param>
        /// <param name="subdivisionId">Subdivision Id</param>
        public PossibleSuperiorsForSubdivisionQuery(int departmentId, int divisionId, int subdivisionId)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="session">Database session.</param>
        /// <returns>Matching entities.</returns>
        public List<User> Execute(ISession session)
        {
            // Department-level superiors are users in the department with no primary division, so
            // users placed in one of its divisions are left out here.
            ICriterion departmentCriterion = Restrictions.Eq("Department.Id", _departmentId)
                        && Restrictions.IsNull("PrimaryDivision.Id")
                        && Restrictions.Eq("CanBeLinkedUser", true);

            // Division-level superiors are users of the division with no primary subdivision;
            // users in one of its subdivisions can match only through the subdivision test.
            ICriterion divisionCriterion = Restrictions.Eq("PrimaryDivision.Id", _divisionId)
                        && Restrictions.IsNull("PrimarySubdivision.Id")
                        && Restrictions.Eq("CanBeLinkedUser", true);

            ICriterion subdivisionCriterion =
                     Restrictions.Eq("PrimarySubdivision.Id", _subdivisionId)
                        && Restrictions.Eq("CanBeLinkedUser", true);


            // A user passing any one of the three tests is returned, and each test requires
            // CanBeLinkedUser.
            List<User> items = session.CreateCriteria<User>()
                .Add(Restrictions.Or(departmentCriterion, Restrictions.Or(divisionCriterion, subdivisionCriterion)))
                .List<User>()
                .ToList();

            return items ?? new List<User>();
        }
    }
}
