/*
 * Finds the users in a given department who have no primary division and are marked
 * CanBeLinkedUser. It uses an NHibernate criteria query over User and returns the matches as a
 * list.
 */
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using System.Collections.Generic;
using System.Linq;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class PossibleSuperiorsForDepartmentQuery : IMultipleEntityQuery<User>
    {
        private int _departmentId;

        public PossibleSuperiorsForDepartmentQuery(int departmentId)
        {
            _departmentId = departmentId;
        }

        #region IMultipleEntityQuery<User> Members

        public List<User> Execute(ISession session)
        {
            // All three conditions must hold. "Department.Id" and "PrimaryDivision.Id" compare the
            // ids of the user's associated department and division.
            ICriterion criteria = Restrictions.And(
                Restrictions.And(
                    Restrictions.Eq("Department.Id", _departmentId),
                    Restrictions.IsNull("PrimaryDivision.Id")),
                Restrictions.Eq("CanBeLinkedUser", true));

            var users = session.CreateCriteria<User>()
                                .Add(criteria)
                                .List<User>().ToList();

            return users ?? new List<User>();
        }

        #endregion
    }
}
