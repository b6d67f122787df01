/*
 * A query run on a given SqlCommand that returns a list of entities.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Queries
{
    public interface IEntityListQuery<T>
    {
        List<T> Execute(SqlCommand command);
    }
}
