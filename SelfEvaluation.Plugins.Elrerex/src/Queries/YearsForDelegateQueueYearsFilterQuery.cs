/*
 * Returns the distinct years of Active or Archived evaluations as lookup items, newest first, and
 * marks the newest year as the default choice. Each item's Text and Value come from the same Year
 * column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NHibernate;
using SelfEvaluation.Domain.Entities;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain;

namespace SelfEvaluation.Plugins.Elrerex.Queries
{
    public class YearsForDelegateQueueYearsFilterQuery : SelfEvaluation.Domain.Queries.IEntityListQuery<LookupListItem<int>>
    {
        public YearsForDelegateQueueYearsFilterQuery()
        {
           
        }

        public List<LookupListItem<int>> Execute(SqlCommand command)
        {
            List<LookupListItem<int>> yearsList = new List<LookupListItem<int>>();

            StringBuilder query = new StringBuilder();
            query.Append("SELECT DISTINCT ");
            query.Append("    Year ");
            query.Append("FROM ");
            query.Append("    Evaluations ");
            query.Append("WHERE ");
			// Both statuses are compared on the same column, so the OR needs no parentheses here.
			query.Append("    Status = 'Active' OR Status = 'Archived' ");
            query.Append("ORDER BY ");
            query.Append("    Year DESC ");
            command.CommandText = query.ToString();

            SqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                LookupListItem<int> yearItem = new LookupListItem<int>();
                yearItem.Text = reader["Year"].ToString();
                // Value reads the nullable result directly, which expects Year to be non-null for
                // every returned row.
                yearItem.Value = DBValue.ToNullableInt(reader["Year"]).Value;

                yearsList.Add(yearItem);
            }

            // Because the rows are ordered by Year descending, the first item is the latest year;
            // for years 2021 and 2020, 2021 becomes the default. An empty result marks no default.
            if (yearsList.Count > 0)
            {
                yearsList[0].IsDefault = true;
            }

            return yearsList;
        }
    }
}
