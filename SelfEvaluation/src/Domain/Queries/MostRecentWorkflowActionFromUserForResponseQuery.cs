/*
 * Fetches the latest workflow action that one user took on one response, or null when there is
 * none. Execute fills a caller-supplied SqlCommand with parameterised SQL, reads at most one row,
 * and maps it to a WorkflowAction whose Response and ActingUser carry only their ids.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Queries
{
    public class MostRecentWorkflowActionFromUserForResponseQuery : ISingleEntityQuery<Entities.WorkflowAction>
    {
        private int _userId = 0;
        private int _responseId = 0;

        public MostRecentWorkflowActionFromUserForResponseQuery(int userId, int responseId)
        {
            _userId = userId;
            _responseId = responseId;
        }

        public Entities.WorkflowAction Execute(SqlCommand command)
        {
            StringBuilder builder = new StringBuilder();
            // TOP 1 with Timestamp DESC picks the newest row; on equal timestamps the database
            // decides which row comes back.
            builder.Append("SELECT TOP 1 ");
            builder.Append("    wa.* ");
            builder.Append("FROM ");
            builder.Append("    WorkflowActions wa ");
            builder.Append("WHERE ");
            builder.Append("    wa.ActingUserId = @userId ");
            builder.Append("    AND wa.ResponseId = @responseId ");
            builder.Append("ORDER BY ");
            builder.Append("    wa.Timestamp DESC ");

            command.CommandText = builder.ToString();
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _userId;
            command.Parameters.Add("@responseId", SqlDbType.Int).Value = _responseId;

            SqlDataReader reader = command.ExecuteReader();
            Entities.WorkflowAction action = null;
            if (reader.Read())
            {
                action = new Entities.WorkflowAction();
                // Nullable .Value throws InvalidOperationException if Id, ResponseId or
                // ActingUserId is database null; only Timestamp may stay null.
                action.Id = DBValue.ToNullableInt(reader["Id"]).Value;
                action.Response = new Entities.Response() { Id = DBValue.ToNullableInt(reader["ResponseId"]).Value };
                action.ActingUser = new SelfEvaluation.Domain.Entities.User() { Id = DBValue.ToNullableInt(reader["ActingUserId"]).Value };
                action.Action = reader["Action"].ToString();
                action.Timestamp = DBValue.ToNullableDateTime(reader["Timestamp"]);
            }
            reader.Close();

            return action;
        }
    }
}
