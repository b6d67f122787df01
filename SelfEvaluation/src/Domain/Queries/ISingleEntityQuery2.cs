/*
 * A query for one entity that runs on an NHibernate session instead of a SqlCommand.
 */
using NHibernate;

namespace SelfEvaluation.Domain.Queries
{
    public interface ISingleEntityQuery2<T>
    {
        T Execute(ISession session);
    }
}
