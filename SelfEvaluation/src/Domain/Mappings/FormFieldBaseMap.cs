/*
 * NHibernate mapping for form fields stored in the FormFields table, where the FieldType column
 * selects the subclass; Key is bracketed because KEY is a reserved word in SQL Server.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class FormFieldBaseMap : ClassMap<FormFieldBase>
    {
        public FormFieldBaseMap()
        {
            Table("FormFields");
            DiscriminateSubClassesOnColumn("FieldType");

            Id(x => x.Id).Column("FieldId");
            Map(x => x.Key).Column("[Key]");
            Map(x => x.Name);
            Map(x => x.Position);
            References(x => x.FormObject).Column("ObjectId");
        }
    }
}
