/*
 * Maps SingleLineTextObject as a subclass and stores its properties as a JSON column.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class SingleLineTextObjectMap : SubclassMap<SingleLineTextObject>
    {
        public SingleLineTextObjectMap()
        {
            // A one-to-one Field whose FormObject points back; saves and deletes cascade to it.
            HasOne(x => x.Field)
                .PropertyRef(x => x.FormObject)
                .Cascade.All();

            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
