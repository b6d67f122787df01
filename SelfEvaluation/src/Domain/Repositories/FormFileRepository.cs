/*
 * Repository for FormFile. Its GetAll returns all form files sorted by Filename in ascending
 * order, the order the settings file picker lists them.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Repositories
{
    public class FormFileRepository : NHibernateRepository<FormFile>
    {
        public override List<FormFile> GetAll()
        {
            List<FormFile> all = Session.CreateCriteria<FormFile>()
                .AddOrder(Order.Asc("Filename"))
                .List<FormFile>().ToList();
            return all ?? new List<FormFile>();
        }
    }
}
