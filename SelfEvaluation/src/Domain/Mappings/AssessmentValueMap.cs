/*
 * Maps assessment values to the AssessmentValues table, holding the owning assessment, field, form
 * object, evaluation and choice as foreign-key columns.
 */
using FluentNHibernate.Mapping;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class AssessmentValueMap : ClassMap<AssessmentValue>
    {
        public AssessmentValueMap()
        {
            Table("AssessmentValues");
            Id(x => x.Id);
            this.References(x => x.Assessment).Column("AssessmentId");
            this.References(x => x.Field).Column("FieldId");
            this.References(x => x.Object).Column("FormObjectId");
            this.References(x => x.Evaluation).Column("EvaluationId");
            Map(x => x.BoolValue);
            Map(x => x.IntValue);
            this.References(x => x.Choice).Column("ChoiceId");
            Map(x => x.StringValue).CustomType("StringClob");
            Map(x => x.DateTimeValue);
            // The attachment shares this row's key. Saving or deleting a value cascades to its
            // file, and the file is loaded only when FileValue is read.
            this.HasOne(x => x.FileValue).Cascade.All().LazyLoad();
        }
    }
}
