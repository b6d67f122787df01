/*
 * Fluent NHibernate mapping of FormFile to the FormFiles table, one column per property. Data is a
 * nullable BinaryBlob with length Int32.MaxValue, so a whole file fits in one column.
 */
using System;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class FormFileMap : ClassMap<FormFile>
    {
        public FormFileMap()
        {
            this.Table("FormFiles");
            this.Id(x => x.Id);
            this.Map(x => x.Filename);
            this.Map(x => x.Extension);
            this.Map(x => x.Type);
            this.Map(x => x.Size);
            this.Map(x => x.Data).CustomType("BinaryBlob").Length(Int32.MaxValue).Nullable();
            this.Map(x => x.CreatedAt);
            this.Map(x => x.UpdatedAt);
        }
    }
}
