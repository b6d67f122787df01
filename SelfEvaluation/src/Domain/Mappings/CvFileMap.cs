/*
 * Maps CV uploads to the CvFiles table as a one-to-one companion of a response, holding file
 * metadata, timestamps and nullable raw bytes.
 */
using System;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class CvFileMap : ClassMap<CvFile>
    {
        public CvFileMap()
        {
            Table("CvFiles");

            // The key is copied from Response, so a CV file shares its response's id.
            Id(x => x.ResponseId)
                .GeneratedBy.Foreign("Response");

            HasOne(x => x.Response)
                .Constrained()
                .ForeignKey("ResponseId");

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
