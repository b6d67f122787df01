/*
 * Reads comments through the inherited NHibernate session with criteria queries. Each query
 * applies a distinct-root transformer, so a comment appears once even when joined rows repeat it.
 * The result is copied into a new List.
 */
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Repositories
{
    public class CommentRepository : NHibernateRepository<Comment>
    {
        public List<Comment> CommentsFromUser (int userId)
        {
            var comments = Session.CreateCriteria<Comment>()
                .Add(Restrictions.Eq("User.Id", userId))
                .SetResultTransformer(Transformers.DistinctRootEntity);

            var result = comments.List<Comment>();
            return new List<Comment>(result);
        }

        public List<Comment> CommentsForResponse(int responseId, CommentDirection direction)
        {
            var comments = Session.CreateCriteria<Comment>()
                .Add(Restrictions.Eq("Response.Id", responseId))
                .Add(Restrictions.Eq("Direction", direction))
                .SetFetchMode("User", FetchMode.Join)
                .SetResultTransformer(Transformers.DistinctRootEntity);

            var result = comments.List<Comment>();
            return new List<Comment>(result);
        }
    }
}
