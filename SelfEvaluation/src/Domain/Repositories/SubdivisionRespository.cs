/*
 * Repository for Subdivision entities that overrides GetAll with an NHibernate criteria query over
 * every subdivision.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using SelfEvaluation.Configuration;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Repositories
{
    public class SubdivisionRespository : NHibernateRepository<Subdivision>
    {
        public override List<Subdivision> GetAll()
        {
            // DistinctRootEntity drops repeated root entities that joined rows would produce; an
            // empty table yields an empty list.
            var subdivisions = Session.CreateCriteria<Subdivision>().SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity).List<Subdivision>().ToList();
            return subdivisions ?? new List<Subdivision>();
        }
    }
}
