/*
 * Loads every workflow task sent from or to one user, using hand-written SQL on a command the
 * caller supplies. Each row becomes a WorkflowTask whose response and users are stub objects that
 * carry only their ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using System.Data.SqlClient;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    public class WorkflowTasksReferencingUserQuery : IEntityListQuery<WorkflowTask>
    {
        private int _userId = 0;

        public WorkflowTasksReferencingUserQuery(int userId)
        {
            _userId = userId;
        }

        public List<WorkflowTask> Execute(SqlCommand command)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("    wt.Id, wt.ResponseId, wt.FromUserId, wt.ToUserId, wt.Task, wt.CreatedOn, wt.CompletedOn ");
            sb.Append("FROM ");
            sb.Append("    WorkflowTasks wt ");
            sb.Append("WHERE ");
            // The single @userId parameter fills both sides of the OR.
            sb.Append("    wt.FromUserId = @userId OR wt.ToUserId = @userId ");

            command.CommandText = sb.ToString();
            command.Parameters.Add("@userId", System.Data.SqlDbType.Int).Value = _userId;

            var results = command.ExecuteReader();
            List<WorkflowTask> workflowTasks = new List<WorkflowTask>();

            while (results.Read())
            {
                WorkflowTask workflowTask = new WorkflowTask();
                workflowTask.Id = DBValue.ToNullableInt(results["Id"]);
                // ResponseId, FromUserId and ToUserId must hold values, since .Value is taken on
                // each parsed result.
                workflowTask.Response = new Response() { Id = DBValue.ToNullableInt(results["ResponseId"]).Value };
                workflowTask.FromUser = new User() { Id = DBValue.ToNullableInt(results["FromUserId"]).Value, };
                workflowTask.ToUser = new User() { Id = DBValue.ToNullableInt(results["ToUserId"]).Value, };
                // Task is read as text, and a database null becomes an empty string through
                // ToString.
                workflowTask.Task = results["Task"].ToString();
                workflowTask.CreatedOn = DBValue.ToNullableDateTime(results["CreatedOn"]);
                workflowTask.CompletedOn = DBValue.ToNullableDateTime(results["CompletedOn"]);
                workflowTasks.Add(workflowTask);
            }

            // Closing the reader frees the command's connection for a later query; the task list
            // is already fully built by this point.
            results.Close();

            return workflowTasks;
        }
    }
}
