/*
 * Lists the distinct years of evaluations whose status is Active or Archived, newest first, as
 * lookup items whose text and value are both the year. The first (newest) item is marked as the
 * default choice.
 */
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Priraria.Queries
{
    /// <summary>
    /// Retrieves all years for the years filter of the delegate queue
    /// </summary>
    public class YearsForDelegateQueueYearsFilterQuery : IEntityListQuery<LookupListItem<int>>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public YearsForDelegateQueueYearsFilterQuery()
        { }

        /// <summary>
        /// Executes the query and returns its result.
        /// </summary>
        /// <returns>A years list</returns>
        public List<LookupListItem<int>> Execute(SqlCommand command)
        {
            // Stays empty when no evaluation matches, and is then returned as is.
            List<LookupListItem<int>> items = new List<LookupListItem<int>>();

            StringBuilder commandText = new StringBuilder();

            commandText.Append("SELECT DISTINCT ");
            commandText.Append("    Year ");
            commandText.Append("FROM ");
            commandText.Append("    [priraria].Evaluations ");
            commandText.Append("WHERE ");
            commandText.Append("    Status = 'Active' OR Status = 'Archived' ");
            commandText.Append("ORDER BY ");
            // Descending order puts the newest year at index 0, which is the one marked default
            // below.
            commandText.Append("    Year DESC ");

            command.CommandText = commandText.ToString();

            SqlDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                LookupListItem<int> item = new LookupListItem<int>();

                item.Text = reader["Year"].ToString();
                // Year must not be null here, or .Value throws.
                item.Value = DBValue.ToNullableInt(reader["Year"]).Value;

                items.Add(item);
            }

            // On an empty list no item is marked default.
            if (items.Count > 0)
            {
                items[0].IsDefault = true;
            }

            return items;
        }
    }
}
