/*
 * Maps the subclass's Fields as an eagerly loaded one-to-many keyed on ObjectId, maintained from
 * the field side and cascading all operations. Properties persists through a PropertiesJson
 * column.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings {
    public class CheckedParagraphObjectMap : SubclassMap<CheckedParagraphObject> {
        public CheckedParagraphObjectMap() {
            HasMany<FormFieldBase> ( x => x.Fields )
            .KeyColumn ( "ObjectId" )
            .Inverse()
            .Not.LazyLoad()
            .Cascade.All()
            ;

            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
