/*
 * Loads every department sorted by name, together with its divisions and their subdivisions, in a
 * single joined NHibernate criteria query.
 */
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain.Entities;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

namespace SelfEvaluation.Domain.Repositories
{
    public class DepartmentRepository : NHibernateRepository<Department>
    {
        public override List<Department> GetAll()
        {
            // The joined fetches repeat each department once per joined row; DistinctRootEntity
            // collapses those repeats back to one instance per department.
            List<Department> departments = Session.CreateCriteria<Department>()
                .AddOrder(Order.Asc("Name"))
                .SetFetchMode("Divisions", FetchMode.Join)
                .SetFetchMode("Divisions.Subdivisions", FetchMode.Join)
                .SetResultTransformer(Transformers.DistinctRootEntity)
                .List<Department>().ToList();

            return departments ?? new List<Department>();
        }

    }
}
