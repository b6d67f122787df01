/*
 * Lists, through an NHibernate criteria query, the users of one department who have no primary
 * division and can be linked users. The department id is fixed when the query is built and is
 * applied when Execute runs against the given session.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins.Elrerex.Queries
{
    public class PossibleSuperiorsForDepartmentQuery : IMultipleEntityQuery<User>
    {
        int _departmentId;

        public PossibleSuperiorsForDepartmentQuery(int departmentId)
        {
            _departmentId = departmentId;
        }
        public List<User> Execute(ISession session)
        {
            // All three restrictions must hold; the IsNull test on PrimaryDivision.Id keeps only
            // users with no primary division set.
            var criterion = Restrictions.And(
                Restrictions.And(Restrictions.Eq("Department.Id", _departmentId), Restrictions.IsNull("PrimaryDivision.Id")),
                Restrictions.Eq("CanBeLinkedUser", true));

            var userList = session.CreateCriteria(typeof(User)).Add(criterion).List<User>().ToList();

            if (userList != null)
                return userList;
            else
                return new List<User>();
        }
    }
}
