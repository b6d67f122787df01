/*
 * Fluent NHibernate mapping of ResponseValue to the ResponseValues table. Entity references become
 * explicitly named foreign key columns, scalar values map to same-named columns, and StringValue
 * uses the StringClob type so it maps to a large text column.
 */
using System;
using System.Data;
using FluentNHibernate.Automapping;
using FluentNHibernate.Conventions.AcceptanceCriteria;
using FluentNHibernate.Conventions.Instances;
using FluentNHibernate.Conventions.Helpers;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class ResponseValueMap : ClassMap<ResponseValue>
    {
        public ResponseValueMap()
        {
            this.Table("ResponseValues");
            this.Id(x => x.Id);
            this.References(x => x.Response).Column("ResponseId");
            this.References(x => x.Field).Column("FieldId");
            this.References(x => x.Object).Column("FormObjectId");
            this.References(x => x.Evaluation).Column("EvaluationId");
            this.Map(x => x.BoolValue);
            this.Map(x => x.IntValue);
            this.References(x => x.Choice).Column("ChoiceId");
            this.Map(x => x.StringValue).CustomType("StringClob");
            this.Map(x => x.DateTimeValue);
            // One-to-one link to the attachment; saves, updates and deletes cascade to it, and it
            // is loaded only on first access.
            this.HasOne(x => x.FileValue).Cascade.All().LazyLoad();
        }
    }
}
