using System;
using System.Text;
using System.Data.SqlClient;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Commands
{
    /// <summary>
    /// Replaces the open workflow task of a response with a new review task.
    /// </summary>
    public class ReassignActiveWorkflowTaskForResponseCommand : ICommand
    {
        // private variables

        private int _responseId = 0;
        /// <summary>
        /// The from-user is recorded on the new task only. It plays no part in choosing which task
        /// is deleted.
        /// </summary>
        private int _fromUserId = 0;
        private int _toUserId = 0;

        /// <summary>
        /// Replaces the open workflow task of a response with a new review task.
        /// </summary>
        /// <param name="responseId">Response id that represents the task.</param>
        /// <param name="fromUserId">User id the task comes from.</param>
        /// <param name="toUserId">User id to assign the task to.</param>
        public ReassignActiveWorkflowTaskForResponseCommand(int responseId, int fromUserId, int toUserId)
        {
            _responseId = responseId;
            _fromUserId = fromUserId;
            _toUserId = toUserId;
        }

        public void Execute(SqlCommand command)
        {
            // The delete and insert are sent as one batch on one command. They are atomic only if
            // the caller has given the command a transaction.
            StringBuilder queryParts = new StringBuilder();

            // set up the command executor
            queryParts.Append("DELETE FROM ");
            queryParts.Append("    WorkflowTasks ");
            queryParts.Append("WHERE ");
            // Only open tasks (CompletedOn null) are removed, so completed tasks stay as history.
            // If no open task exists, the insert still adds one.
            queryParts.Append("    ResponseId = @responseId AND CompletedOn IS NULL ");

            // create new workflow record for response
            queryParts.Append("INSERT INTO ");
            queryParts.Append("    WorkflowTasks (ResponseId, FromUserId, ToUserId, Task, CreatedOn) ");
            queryParts.Append("    VALUES(@responseId, @fromUserId, @toUserId, @task, @createdOn) ");

            // set the command query text
            command.CommandText = queryParts.ToString();

            // add the parameters
            command.Parameters.Add("@responseId", System.Data.SqlDbType.Int).Value = _responseId;
            command.Parameters.Add("@fromUserId", System.Data.SqlDbType.Int).Value = _fromUserId;
            command.Parameters.Add("@toUserId", System.Data.SqlDbType.Int).Value = _toUserId;
            // The new task is always "Review", whatever kind of task was removed.
            command.Parameters.Add("@task", System.Data.SqlDbType.VarChar, 50).Value = "Review"; // initially move on to the Reviewer
            // Local time of the web server, not UTC.
            command.Parameters.Add("@createdOn", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

            // execute the command
            command.ExecuteReader();
        }
    }
}
