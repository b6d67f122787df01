/*
 * Maps Comment to the Comments table with Fluent NHibernate. Direction and Status are stored
 * through their enum custom types, and Response and User are many-to-one links by foreign key
 * columns. Revisions load newest first, and they are saved and deleted together with their
 * comment.
 */
using FluentNHibernate.Data;
using FluentNHibernate.Mapping;

using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class CommentMap : ClassMap<Comment>
    {
        public CommentMap()
        {
            Table("Comments");
            Id(x => x.Id);
            Map(x => x.Direction).CustomType<CommentDirection>();
            Map(x => x.Status).CustomType<CommentStatus>();
            Map(x => x.Text);
            Map(x => x.VisibleToFacultyMember);
            Map(x => x.CreatedOn);
            Map(x => x.ModifiedOn);
            
            References(x => x.Response).Column("ResponseId");
            References(x => x.User).Column("UserId");

            // Inverse means each revision's own CommentId sets the link. AllDeleteOrphan deletes
            // revisions removed from this collection or belonging to a deleted comment.
            HasMany(x => x.Revisions).KeyColumn("CommentId").OrderBy("Timestamp DESC").Inverse().Cascade.AllDeleteOrphan();
        }
    }
}
