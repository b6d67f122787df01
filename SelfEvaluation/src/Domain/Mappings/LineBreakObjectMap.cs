using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    /// <summary>
    /// Maps properties of <see cref="LineBreakObject"/> to fields in database.
    /// </summary>
    public class LineBreakObjectMap : SubclassMap<LineBreakObject>
    {
        public LineBreakObjectMap()
        {
            // Properties persist as a single JSON text column through the PropertiesJson
            // accessors.
            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
