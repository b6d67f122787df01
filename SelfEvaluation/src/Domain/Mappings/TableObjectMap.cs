/*
 * Maps TableObject as a subclass: its Fields load lazily via ObjectId, the table side writes that
 * key and cascades all saves and deletes, and PropertiesJson maps directly.
 */
using System.Linq;
using SelfEvaluation.Domain.Entities.FormObjects;
using FluentNHibernate.Mapping;

namespace SelfEvaluation.Domain.Mappings
{
    public class TableObjectMap : SubclassMap<TableObject>
    {
        public TableObjectMap()
        {
            HasMany(x => x.Fields)
                .LazyLoad()
                .KeyColumn("ObjectId")
                .Not.Inverse()
                .Cascade.All();

            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
