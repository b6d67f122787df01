/*
 * NHibernate mapping for drop-down objects. The single field is found through its FormObject
 * reference and cascades with the object, and the details object joins via DetailsObjectId.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class DropDownObjectMap : SubclassMap<DropDownObject>
    {
        public DropDownObjectMap() 
        {
            HasOne(x => x.Field)
                .PropertyRef(x => x.FormObject)
                .Cascade.All();
            
            References(x => x.DetailsObject).Column("DetailsObjectId");

            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
