/*
 * Adds the drop-down's own columns to the base form-field mapping.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class DropDownFieldMap : SubclassMap<DropDownField>
    {
        public DropDownFieldMap()
        {
            // Persists the JSON text from DropDownField.PropertiesJson in a column named
            // Properties.
            Map(x => x.PropertiesJson).Column("Properties");
            // Inverse, so each Choice's Field reference sets FieldId, which is why Clone repoints
            // the copies. Removing a choice from the list deletes its row.
            HasMany(x => x.Choices).KeyColumn("FieldId").Cascade.AllDeleteOrphan().Inverse();
        }
    }
}
