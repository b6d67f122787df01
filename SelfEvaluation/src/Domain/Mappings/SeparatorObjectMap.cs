/*
 * Adds the separator's stored properties to the base form-field mapping.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class SeparatorObjectMap : SubclassMap<SeparatorObject>
    {
        public SeparatorObjectMap()
        {
            // Unlike the drop-down, whose column is named Properties, this column is named
            // PropertiesJson.
            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
