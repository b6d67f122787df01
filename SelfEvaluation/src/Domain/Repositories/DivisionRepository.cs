/*
 * Loads every division ordered by name, with its subdivisions fetched in the same query.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using NHibernate.Transform;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Repositories
{
    public class DivisionRespository : NHibernateRepository<Division>
    {
        public override List<Division> GetAll()
        {
            // The join returns one row per subdivision, so the distinct-root transformer folds
            // those rows back into one Division each.
            List<Division> divisions = Session.CreateCriteria<Division>()
                .AddOrder(Order.Asc("Name"))
                .SetFetchMode("Subdivisions", NHibernate.FetchMode.Join)
                .SetResultTransformer(new DistinctRootEntityResultTransformer())
                .List<Division>().ToList();

            return divisions ?? new List<Division>();
        }
    }
}
