/*
 * Maps the text area form field subclass, storing its PropertiesJson value in the Properties
 * column.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class TextAreaFieldMap : SubclassMap<TextAreaField>
    {
        public TextAreaFieldMap()
        {
            Map(x => x.PropertiesJson).Column("Properties");
        }
    }
}
