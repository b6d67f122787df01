/*
 * Lists the distinct years of evaluations whose status is Active or Archived, newest first, as
 * lookup items for the delegate-queue year filter. The newest year is marked as the default
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries {
    public class YearsForDelegateQueueYearsFilterQuery : IEntityListQuery<LookupListItem<int>> {
        public YearsForDelegateQueueYearsFilterQuery() {
        }

        public List<LookupListItem<int>> Execute(SqlCommand command) {
            List<LookupListItem<int>> list = new List<LookupListItem<int>>();
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT DISTINCT ");
            sql.Append("    Year ");
            sql.Append("FROM ");
            sql.Append("    Evaluations ");
            sql.Append("WHERE ");
            sql.Append("    Status = 'Active' OR Status = 'Archived' ");
            sql.Append("ORDER BY ");
            sql.Append("    Year DESC ");

            command.CommandText = sql.ToString();
            using (SqlDataReader reader = command.ExecuteReader()) {
                // The same year value supplies both the display text and the integer Value of each
                // item.
                while (reader.Read()) {
                    LookupListItem<int> item = new LookupListItem<int>();
                    item.Text = reader["Year"].ToString();
                    item.Value = DBValue.ToNullableInt(reader["Year"]).Value;
                    list.Add(item);
                }
            }

            // Rows are ordered by year descending, so index 0 is the latest year; an empty result
            // leaves no default.
            if (list.Count > 0) {
                list[0].IsDefault = true;
            }

            return list;

        }
    }
}
