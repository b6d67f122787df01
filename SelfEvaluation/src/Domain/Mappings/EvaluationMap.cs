/*
 * Maps Evaluation to the Evaluations table with its scalar columns, a Department reference through
 * DepartmentId that never cascades, and a set of FormObjects keyed by EvaluationId.
 */
using System.Web;
using System.Data.SqlClient;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class EvaluationMap : ClassMap<Evaluation>
    {
        public EvaluationMap()
        {
            Table("Evaluations");
            Id(x => x.Id);
            Map(x => x.Year);
            Map(x => x.ReviewType);
            Map(x => x.Status);
            Map(x => x.LastFormScopeUniqueId);
            References(x => x.Department).Cascade.None().Column("DepartmentId");
            // Inverse leaves EvaluationId to the form object side; AllDeleteOrphan deletes form
            // objects removed from the set.
            HasMany(x => x.FormObjects).AsSet().KeyColumn("EvaluationId").Cascade.AllDeleteOrphan().Inverse();
        }
    }
}
