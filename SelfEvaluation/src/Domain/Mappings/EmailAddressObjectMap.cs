/*
 * Maps the email address form object as a subclass: a one-to-one Field matched on its FormObject
 * with all operations cascading, plus the stored properties JSON.
 */
using System.Linq;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class EmailAddressObjectMap : SubclassMap<EmailAddressObject>
    {
        public EmailAddressObjectMap()
        {
            HasOne(x => x.Field).PropertyRef(x => x.FormObject).Cascade.All();
            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
