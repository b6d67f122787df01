/*
 * Loads every workflow action recorded against one response, newest first. Execute gives the SQL
 * and @responseId to a caller-owned SqlCommand and maps each row to a WorkflowAction with Response
 * and ActingUser stubs that carry only ids.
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
    public class WorkflowActionsForResponseQuery : IEntityListQuery<Entities.WorkflowAction>
    {
        private int _responseId = 0;

        public WorkflowActionsForResponseQuery(int responseId)
        {
            _responseId = responseId;
        }

        public List<Entities.WorkflowAction> Execute(SqlCommand command)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            builder.Append("    wa.* ");
            builder.Append("FROM ");
            builder.Append("    WorkflowActions wa ");
            builder.Append("WHERE ");
            builder.Append("    wa.ResponseId = @responseId ");
            builder.Append("ORDER BY ");
            builder.Append("    wa.Timestamp DESC ");

            command.CommandText = builder.ToString();
            command.Parameters.Add("@responseId", SqlDbType.Int).Value = _responseId;

            SqlDataReader reader = command.ExecuteReader();
            List<Entities.WorkflowAction> list = new List<Entities.WorkflowAction>();
            while (reader.Read())
            {
                Entities.WorkflowAction action = new Entities.WorkflowAction();
                // A database null in Id, ResponseId or ActingUserId makes .Value throw, while a
                // null Timestamp is kept as null.
                action.Id = DBValue.ToNullableInt(reader["Id"]).Value;
                action.Response = new Entities.Response() { Id = DBValue.ToNullableInt(reader["ResponseId"]).Value };
                action.ActingUser = new SelfEvaluation.Domain.Entities.User() { Id = DBValue.ToNullableInt(reader["ActingUserId"]).Value };
                action.Action = reader["Action"].ToString();
                // Timestamp stays nullable, so sorting by it in SQL can place null-timestamp rows
                // apart from the rest.
                action.Timestamp = DBValue.ToNullableDateTime(reader["Timestamp"]);

                list.Add(action);
            }
            reader.Close();

            return list;
        }
    }
}
