/*
 * Maps CommentRevision onto the CommentRevisions table with Fluent NHibernate. The two enums use
 * custom types, and the three associations are foreign-key columns.
 */
using System.Web;
using SelfEvaluation.Domain.Entities;
using FluentNHibernate.Mapping;

namespace SelfEvaluation.Domain.Mappings
{
    public class CommentRevisionMap : ClassMap<CommentRevision>
    {
        public CommentRevisionMap()
        {
            Table("CommentRevisions");

            Id(x => x.Id);
            Map(x => x.Status).CustomType<CommentStatus>();
            Map(x => x.Direction).CustomType<CommentDirection>();
            // The StringClob type lets Text hold content longer than an ordinary string column
            // allows.
            Map(x => x.Text).CustomType("StringClob");
            Map(x => x.VisibleToFacultyMember);
            Map(x => x.Timestamp);
            // Comment, Response and User are many-to-one references, loaded by the ids stored in
            // these columns.
            References(x => x.Comment).Column("CommentId");
            References(x => x.Response).Column("ResponseId");
            References(x => x.User).Column("UserId");
        }
    }
}
