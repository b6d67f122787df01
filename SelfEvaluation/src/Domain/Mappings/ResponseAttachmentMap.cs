/*
 * Maps ResponseAttachment to the ResponseAttachments table as a one-to-one dependent of
 * ResponseValue that shares its primary key.
 */
using SelfEvaluation.Domain.Entities;
using FluentNHibernate.Mapping;

namespace SelfEvaluation.Domain.Mappings
{
    public class ResponseAttachmentMap : ClassMap<ResponseAttachment>
    {
        public ResponseAttachmentMap()
        {
            Table("ResponseAttachments");
            // The foreign generator copies the id from the associated ResponseValue, so
            // ResponseValue must be set before the attachment is saved.
            Id(x => x.ResponseValueId).GeneratedBy.Foreign("ResponseValue");
            // Constrained ties each attachment row to an existing ResponseValue row with the same
            // key.
            HasOne(x => x.ResponseValue).Constrained().ForeignKey("ResponseValueId"); 
            Map(x => x.Filename);
            Map(x => x.Extension);
            Map(x => x.Type);
            Map(x => x.Size);
            Map(x => x.Data).CustomType("BinaryBlob").Length(int.MaxValue).Nullable();
            Map(x => x.CreatedAt);
            Map(x => x.UpdatedAt);
        }
    }
}
