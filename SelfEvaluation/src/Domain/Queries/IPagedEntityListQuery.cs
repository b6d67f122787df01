/*
 * A query that returns one page of entities, given a start row, a page size and a sort column.
 */
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Queries
{
    public interface IPagedEntityListQuery<T>
    {
        PagedList<T> Execute(SqlCommand command, int startRow, int pageSize, string sortColumn);
    }
}
