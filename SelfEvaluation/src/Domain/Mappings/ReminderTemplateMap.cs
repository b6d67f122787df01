/*
 * Maps ReminderTemplate's id and fields to the ReminderTemplates table through FluentNHibernate;
 * columns take the property names.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class ReminderTemplateMap : ClassMap<ReminderTemplate>
    {
        public ReminderTemplateMap()
        {
            Table("ReminderTemplates");
            Id(x => x.Id);
            Map(x => x.Type);
            Map(x => x.Subject);
            // StringClob maps Body to a large-text column, so long reminder bodies are not held to
            // the default string length.
            Map(x => x.Body).CustomType("StringClob");
            Map(x => x.Active);
            Map(x => x.CreatedAt);
            Map(x => x.UpdatedAt);
        }
    }
}
