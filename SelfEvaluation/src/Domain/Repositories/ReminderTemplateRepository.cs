/*
 * Reads reminder templates through NHibernate and overrides GetAll to return them in a fixed
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Domain.Entities;
using NHibernate.Criterion;

namespace SelfEvaluation.Domain.Repositories
{
    public class ReminderTemplateRepository : NHibernateRepository<ReminderTemplate>
    {
        public ReminderTemplateRepository() { }
        public ReminderTemplateRepository(NHibernate.ISession session) : base(session) { }

        public override List<ReminderTemplate> GetAll()
        {
            // Templates are sorted by Active ascending, so inactive ones come before active ones,
            // and then by Type. DistinctRootEntity drops repeated root rows that a join could
            // otherwise produce.
            var results = Session.CreateCriteria<ReminderTemplate>()
                .AddOrder(Order.Asc("Active"))
                .AddOrder(Order.Asc("Type"))
                .SetResultTransformer(NHibernate.Transform.Transformers.DistinctRootEntity)
                .List<ReminderTemplate>()
                .ToList();
            return results ?? new List<ReminderTemplate>();
        }
    }
}
