/*
 * Deletes one response and every row tied to it in a single batch of six DELETE statements, run on
 * a command supplied by the caller. The command must already have an open connection, as
 * EntityRepository provides. Child tables keyed by ResponseId are cleared first, and the Responses
 * row is cleared last.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Commands
{
    public class RemoveResponseWithCascadingDeleteCommand : ICommand
    {
        /// <summary>
        /// Id of the response to remove. It is used both as the ResponseId filter for the child
        /// tables and as the Id of the Responses row.
        /// </summary>
        private int _responseId = 0;

        public RemoveResponseWithCascadingDeleteCommand(int responseId)
        {
            _responseId = responseId;
        }

        public void Execute(SqlCommand command)
        {
            // Each fragment ends in a space so the appended pieces stay separate tokens. The
            // statements need no semicolons because T-SQL accepts them back to back in one batch.
            StringBuilder sql = new StringBuilder();

            sql.Append("DELETE FROM ");
            sql.Append("    WorkflowActions ");
            sql.Append("WHERE ");
            sql.Append("    ResponseId = @responseId ");

            sql.Append("DELETE FROM ");
            sql.Append("    WorkflowTasks ");
            sql.Append("WHERE ");
            sql.Append("    ResponseId = @responseId ");

            sql.Append("DELETE FROM ");
            sql.Append("    Assessments ");
            sql.Append("WHERE ");
            sql.Append("    ResponseId = @responseId ");

            sql.Append("DELETE FROM ");
            sql.Append("    Comments ");
            sql.Append("WHERE ");
            sql.Append("    ResponseId = @responseId ");

            sql.Append("DELETE FROM ");
            sql.Append("    Answers ");
            sql.Append("WHERE ");
            sql.Append("    ResponseId = @responseId ");

            // Runs after the five child deletes, so rows pointing at the response are gone before
            // the response row itself.
            sql.Append("DELETE FROM ");
            sql.Append("    Responses ");
            sql.Append("WHERE ");
            sql.Append("    Id = @responseId ");
            
            command.CommandText = sql.ToString();
            // The single parameter serves all six statements because they share the name
            // @responseId.
            command.Parameters.Add("@responseId", SqlDbType.Int).Value = _responseId;
            command.ExecuteNonQuery();
        }
    }
}
