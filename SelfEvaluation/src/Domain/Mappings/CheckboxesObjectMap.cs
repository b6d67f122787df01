/*
 * Maps the checkboxes object subclass. Its fields load eagerly through ObjectId, cascade every
 * operation and are inverse-owned by the field side. It also maps a details-object reference and
 * JSON properties.
 */
using System.Linq;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class CheckboxesObjectMap : SubclassMap<CheckboxesObject>
    {
        public CheckboxesObjectMap()
        {
            HasMany(x => x.Fields)
                .Not.LazyLoad()
                .KeyColumn("ObjectId")
                .Cascade.All()
                .Inverse();

            References(x => x.DetailsObject)
                .Column("DetailsObjectId");

            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
