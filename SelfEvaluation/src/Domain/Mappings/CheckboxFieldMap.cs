/*
 * Maps the checkbox field subclass, keeping its JSON-serialized properties in the Properties
 * column.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class CheckboxFieldMap : SubclassMap<CheckboxField>
    {
        public CheckboxFieldMap()
        {
            Map(x => x.PropertiesJson).Column("Properties");
        }
    }
}
