using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    /// <summary>
    /// Maps properties of <see cref="PredefinedTextObject"/> to fields in database.
    /// </summary>
    public class PredefinedTextObjectMap : SubclassMap<PredefinedTextObject>
    {
        public PredefinedTextObjectMap()
        {
            // PredefinedTextObject properties are stored as one serialized JSON string in this
            // column.
            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
