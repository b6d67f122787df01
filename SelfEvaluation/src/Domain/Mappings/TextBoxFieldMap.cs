/*
 * Fluent NHibernate subclass mapping for TextBoxField that stores its PropertiesJson string in a
 * column named Properties.
 */
using System.Web;
using NHibernate.Mapping;
using FluentNHibernate;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class TextBoxFieldMap : SubclassMap<TextBoxField>
    {
        public TextBoxFieldMap()
        {
            Map(x => x.PropertiesJson).Column("Properties");
        }
    }
}
