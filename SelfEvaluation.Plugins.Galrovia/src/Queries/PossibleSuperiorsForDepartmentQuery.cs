/*
 * Lists users who can act as superior for a department. A user qualifies when they are in that
 * department, have no primary division and have CanBeLinkedUser set. An empty list is returned
 * rather than null when nothing matches.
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
    public class PossibleSuperiorsForDepartmentQuery : IMultipleEntityQuery<User>
    {
        private int _departmentId;

        public PossibleSuperiorsForDepartmentQuery(int departmentId)
        {
            _departmentId = departmentId;
        }

        public List<User> Execute(ISession session)
        {
            ICriterion departmentChair = Restrictions.And(Restrictions.And(Restrictions.Eq("Department.Id", _departmentId),
                Restrictions.IsNull("PrimaryDivision.Id")), Restrictions.Eq("CanBeLinkedUser", true));

            List<User> results = session.CreateCriteria<User>()
                .Add(departmentChair)
                .List<User>().ToList<User>();

            return results != null ? results : new List<User>();
        }
    }
}
