/*
 * Loads every Assessment row for one user id into Assessment entities. The caller supplies a
 * SqlCommand already bound to a connection; Execute writes the SQL text and a typed @userId
 * parameter, reads each row, and returns the list. Response and User are only stubs carrying their
 * Id.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    /// <summary>
    /// Query class for selecting the list of Assessments of a user
    /// </summary>
    public class AssessmentFromUserQuery : IEntityListQuery<Assessment>
    {
        #region Fields

        private int _userId = 0;
        #endregion
        #region Constructors

        /// <summary>
        /// The user id is stored once here and bound as the query parameter each time Execute runs.
        /// </summary>
        public AssessmentFromUserQuery(int userId)
        {
            _userId = userId;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Executes the query and returns the results.
        /// </summary>
        /// <param name="command">A command that has already been configured with a connection.</param>
        /// <returns></returns>
        /// 
        public List<Assessment> Execute(SqlCommand command)
        {
            List<Assessment> entityList = new List<Assessment>();

            // Built as plain text with no user data inside it; the id travels only through the
            // @userId parameter.
            command.CommandText = "SELECT ";
            command.CommandText += "    Id, ResponseId, UserId, AnswerToQuestion01, AnswerToQuestion02, AnswerToQuestion03, CreatedOn, ModifiedOn ";
            command.CommandText += "FROM ";
            command.CommandText += "    Assessments ";
            command.CommandText += "WHERE ";
            command.CommandText += "    UserId = @userId ";

            command.Parameters.Add("@userId", SqlDbType.Int).Value = _userId;

            // The reader is closed below, but the command and its connection stay with the caller.
            SqlDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                Assessment entity = new Assessment();

                // The Id, ResponseId and UserId columns are read with .Value, so each row must
                // supply them.
                entity.Id = DBValue.ToNullableInt(reader["Id"]).Value;
                entity.Response = new Response { Id = DBValue.ToNullableInt(reader["ResponseId"]).Value };
                entity.User = new User { Id = DBValue.ToNullableInt(reader["UserId"]).Value };
                // A NULL column comes back as DBNull, whose ToString gives an empty string, so the
                // answer fields are never null.
                entity.AnswerToQuestion01 = reader["AnswerToQuestion01"].ToString();
                entity.AnswerToQuestion02 = reader["AnswerToQuestion02"].ToString();
                entity.AnswerToQuestion03 = reader["AnswerToQuestion03"].ToString();
                // Null timestamps stay null in these nullable properties.
                entity.CreatedOn = DBValue.ToNullableDateTime(reader["CreatedOn"]);
                entity.ModifiedOn = DBValue.ToNullableDateTime(reader["ModifiedOn"]);

                entityList.Add(entity);
            }

            reader.Close();

            return entityList;
        }
        #endregion
    }
}
