/*
 * Maps attachments to the AssessmentAttachments table as the dependent side of a one-to-one with
 * AssessmentValue, sharing its primary key.
 */
using FluentNHibernate.Mapping;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
    public class AssessmentAttachmentMap : ClassMap<AssessmentAttachment>
    {
        public AssessmentAttachmentMap()
        {
            Table("AssessmentAttachments");

            // The key is copied from the linked AssessmentValue on save, so that reference must be
            // set first.
            Id(x => x.AssessmentValueId).GeneratedBy.Foreign("AssessmentValue");
            this.HasOne(x => x.AssessmentValue).Constrained().ForeignKey("AssessmentValueId");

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
