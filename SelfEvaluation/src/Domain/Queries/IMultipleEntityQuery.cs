/*
 * A query run on an NHibernate session that returns a list of entities.
 */
using System.Collections.Generic;
using NHibernate;

namespace SelfEvaluation.Domain.Queries
{
    public interface IMultipleEntityQuery<T>
    {
        List<T> Execute(ISession session);
    }
}
