/*
 * Subclass mapping for ParagraphTextObject: its Field is one-to-one, matched on the field's
 * FormObject property and cascading all operations, and PropertiesJson is stored in a column of
 * that name.
 */
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class ParagraphTextObjectMap : SubclassMap<ParagraphTextObject>
    {
        public ParagraphTextObjectMap()
        {
            HasOne(x => x.Field).PropertyRef(x => x.FormObject).Cascade.All();
            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
