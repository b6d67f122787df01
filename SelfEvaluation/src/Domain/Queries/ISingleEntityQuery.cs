/*
 * A query run on a given SqlCommand that returns one entity.
 */
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Queries
{
    public interface ISingleEntityQuery<T>
    {
        T Execute(SqlCommand command);
    }
}
