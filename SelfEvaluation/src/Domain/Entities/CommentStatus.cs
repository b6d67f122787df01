/*
 * Lifecycle states of a comment and its revisions, mapped as a custom type.
 */
using System.Web;

namespace SelfEvaluation.Domain.Entities
{
    public enum CommentStatus
    {
        None,
        Saved,
        Submitted,
        Pending,
        Completed
    }
}
