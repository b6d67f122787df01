/*
 * Loads every workflow action one user performed, across all responses, mapping each row to a
 * WorkflowAction with id-only Response and ActingUser stubs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Queries
{
    public class WorkflowActionsReferencingUserQuery : IEntityListQuery<Entities.WorkflowAction>
    {
        private int _userId = 0;

        public WorkflowActionsReferencingUserQuery(int userId)
        {
            _userId = userId;
        }

        public List<Entities.WorkflowAction> Execute(SqlCommand command)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            // The five columns named here are exactly the ones read below.
            builder.Append("    wa.Id, wa.ResponseId, wa.ActingUserId, wa.Action, wa.Timestamp ");
            builder.Append("FROM ");
            builder.Append("    WorkflowActions wa ");
            builder.Append("WHERE ");
            // With no ORDER BY, the list follows whatever order the database returns.
            builder.Append("    wa.ActingUserId = @userId ");

            command.CommandText = builder.ToString();
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _userId;

            SqlDataReader reader = command.ExecuteReader();
            List<Entities.WorkflowAction> list = new List<Entities.WorkflowAction>();
            while (reader.Read())
            {
                Entities.WorkflowAction action = new Entities.WorkflowAction();
                // A database null in Id, ResponseId or ActingUserId makes .Value throw, while a
                // null Timestamp passes through.
                action.Id = DBValue.ToNullableInt(reader["Id"]).Value;
                action.Response = new Entities.Response() { Id = DBValue.ToNullableInt(reader["ResponseId"]).Value };
                action.ActingUser = new Domain.Entities.User() { Id = DBValue.ToNullableInt(reader["ActingUserId"]).Value };
                action.Action = reader["Action"].ToString();
                action.Timestamp = DBValue.ToNullableDateTime(reader["Timestamp"]);

                list.Add(action);
            }
            reader.Close();

            return list;
        }
    }
}
