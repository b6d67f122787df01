/*
 * A query that runs on a given SqlCommand and returns one item.
 */
using System.Data.SqlClient;

namespace SelfEvaluation.Domain
{
    public interface ISingleItemQuery<T>
    {
        T Execute(SqlCommand command);
    }
}
