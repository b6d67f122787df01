/*
 * Loads the open workflow task for one response with plain ADO.NET on a command supplied by the
 * caller. It returns null when no open task exists.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;

using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    public class ActiveWorkflowTaskForResponseQuery : ISingleEntityQuery<WorkflowTask>
    {
        private int _responseId = 0;

        public ActiveWorkflowTaskForResponseQuery(int responseId)
        {
            _responseId = responseId;
        }

        public WorkflowTask Execute(SqlCommand command)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT TOP 1 ");
            sb.Append("    wt.Id, wt.ResponseId, wt.FromUserId, wt.ToUserId, wt.Task, wt.CreatedOn, wt.CompletedOn ");
            sb.Append("FROM ");
            sb.Append("    WorkflowTasks wt ");
            sb.Append("WHERE ");
            sb.Append("    wt.ResponseId = @responseId ");
            // An open task is one whose CompletedOn is NULL, and at most one row is read.
            sb.Append("    AND wt.CompletedOn IS NULL ");

            command.CommandText = sb.ToString();

            // The id goes in as a typed int parameter rather than being spliced into the SQL text.
            command.Parameters.Add("@responseId", System.Data.SqlDbType.Int).Value = _responseId;

            SqlDataReader reader = command.ExecuteReader();

            WorkflowTask wt = null;
            if (reader.Read())
            {
                wt = new WorkflowTask();
                wt.Id = DBValue.ToNullableInt(reader["Id"]);
                // The response and both users are stub entities that carry only their ids. Calling
                // .Value throws if ToNullableInt yields no value for those columns.
                wt.Response = new Response() { Id = DBValue.ToNullableInt(reader["ResponseId"]).Value };
                wt.FromUser = new User() { Id = DBValue.ToNullableInt(reader["FromUserId"]).Value };
                wt.ToUser = new User() { Id = DBValue.ToNullableInt(reader["ToUserId"]).Value };
                wt.Task = reader["Task"].ToString();
                wt.CreatedOn = DBValue.ToNullableDateTime(reader["CreatedOn"]);
                wt.CompletedOn = DBValue.ToNullableDateTime(reader["CompletedOn"]);
            }

            // Closing the reader frees the connection so the caller can run further commands on
            // it.
            reader.Close();
            return wt;
        }
    }
}
