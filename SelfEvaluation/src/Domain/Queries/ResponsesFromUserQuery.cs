/*
 * Loads every response of one user, each joined to its evaluation and that evaluation's
 * department. The SQL is written into a SqlCommand that the caller supplies, with the user id
 * passed as a typed parameter. Each row becomes a new Response holding its own new Evaluation and
 * Department objects. The User on each response has only its Id filled in.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Queries
{
    public class ResponsesFromUserQuery : IEntityListQuery<Response>
    {
        private int _userId = 0;

        public ResponsesFromUserQuery(int userId)
        {
            this._userId = userId;
        }

        /// <summary>
        /// The caller must supply a command with a usable connection. Any CommandText already on it
        /// is replaced.
        /// </summary>
        public List<Response> Execute(SqlCommand command)
        {
            List<Response> responses = new List<Response>();

            command.CommandText = "SELECT ";            
            command.CommandText += "    r.Id, r.UserId, r.Status, r.CvFileName, e.Id AS EvaluationId, e.Year AS EvaluationYear, e.Status AS EvaluationStatus, ";
            command.CommandText += "    e.Id AS EvaluationId, e.Year AS EvaluationYear, e.Status AS EvaluationStatus, ";
            command.CommandText += "    d.Id AS DepartmentId, d.Name AS DepartmentName ";
            command.CommandText += "FROM ";
            command.CommandText += "    Responses r ";
            command.CommandText += "    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ";
            command.CommandText += "    INNER JOIN Departments d ON e.DepartmentId = d.Id ";
            command.CommandText += "WHERE ";
            command.CommandText += "    r.UserId = @userId  ";

            // Passing the id as an Int parameter keeps it out of the SQL text.
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _userId;

            SqlDataReader dr = command.ExecuteReader();

            while (dr.Read())
            {
                Response response = new Response();
                // The id columns are read with .Value, so a null returned by DBValue.ToNullableInt
                // throws InvalidOperationException.
                response.Id = DBValue.ToNullableInt(dr["Id"]).Value;
                response.Status = DBValue.ToNonNullString(dr["Status"]);
                response.CvFileName = DBValue.ToNonNullString(dr["CvFileName"]);

                Evaluation evaluation = new Evaluation();
                evaluation.Id = DBValue.ToNullableInt(dr["EvaluationId"]).Value;
                // Year stays nullable, so an evaluation without a year keeps null here instead of
                // throwing.
                evaluation.Year = DBValue.ToNullableInt(dr["EvaluationYear"]);
                // DBNull.ToString() returns an empty string, so a NULL status becomes "".
                evaluation.Status = dr["EvaluationStatus"].ToString();

                Department department = new Department();
                department.Id = DBValue.ToNullableInt(dr["DepartmentId"]).Value;
                department.Name = DBValue.ToNonNullString(dr["DepartmentName"]);

                evaluation.Department = department;
                response.Evaluation = evaluation;
                // Only Id is filled in on this User; its other properties keep their defaults.
                response.User = new User() { Id = DBValue.ToNullableInt(dr["UserId"]).Value };

                responses.Add(response);
            }
            // The reader is closed before returning, so the connection is free for the caller's
            // next command.
            dr.Close();

            return responses;
        }
    }
}
