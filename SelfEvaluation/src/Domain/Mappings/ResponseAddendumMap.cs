/*
 * Maps ResponseAddendum to the ResponseAddenda table, keyed by Id, with a many-to-one link to
 * Response through the ResponseId column.
 */
using SelfEvaluation.Domain.Entities;
using FluentNHibernate.Mapping;

namespace SelfEvaluation.Domain.Mappings
{
    public class ResponseAddendumMap : ClassMap<ResponseAddendum>
    {
        public ResponseAddendumMap()
        {
            Table("ResponseAddenda");
            Id(x => x.Id);
            References(x => x.Response).Column("ResponseId");
            Map(x => x.Filename);
            Map(x => x.Extension);
            Map(x => x.Type);
            Map(x => x.Size);
            // Length int.MaxValue keeps the blob column from being limited to a default length,
            // and Nullable allows a row without data.
            Map(x => x.Data).CustomType("BinaryBlob").Length(int.MaxValue).Nullable();
            Map(x => x.CreatedAt);
            Map(x => x.UpdatedAt);
        }
    }
}
