/*
 * Fills the year filter of the delegate queue with each distinct year that has an 'Active' or
 * 'Archived' evaluation. Each year serves as both the text and the value of a lookup item.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class YearsForDelegateQueueYearsFilterQuery : IEntityListQuery<LookupListItem<int>>
    {
        public YearsForDelegateQueueYearsFilterQuery()
        {
        }

        public List<LookupListItem<int>> Execute(SqlCommand command)
        {
            var list = new List<LookupListItem<int>>();

            var builder = new StringBuilder();
            builder.Append("SELECT DISTINCT ");
            builder.Append("    Year ");
            builder.Append("FROM ");
            builder.Append("    [partners].Evaluations ");
            builder.Append("WHERE ");
            builder.Append("    Status = 'Active' OR Status = 'Archived' ");
            builder.Append("ORDER BY ");
            // Sorting in descending order puts the latest year first, and that item becomes the
            // default below.
            builder.Append("    Year DESC ");

            command.CommandText = builder.ToString();

            SqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                var item = new LookupListItem<int>();
                item.Text = reader["Year"].ToString();
                // .Value throws if the converted Year is null.
                item.Value = DBValue.ToNullableInt(reader["Year"]).Value;
                list.Add(item);
            }

            // With no qualifying evaluations, the list is empty and no item is marked as the
            // default.
            if (list.Count > 0)
            {
                list[0].IsDefault = true;
            }

            return list;
        }
    }
}
