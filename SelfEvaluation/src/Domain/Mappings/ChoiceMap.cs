/*
 * Maps each choice to a row in the Choices table, keyed by ChoiceId and linked to its field
 * through FieldId.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class ChoiceMap : ClassMap<Choice>
    {
        public ChoiceMap()
        {
            Table("Choices");

            Id(x => x.Id).Column("ChoiceId");

            References(x => x.Field).Column("FieldId");

            Map(x => x.Text);
            Map(x => x.Position);
            Map(x => x.Active);
        }
    }
}
