/*
 * Loads the assessment one user made on one response and maps it to an Assessment whose Response
 * and User carry only their ids. Execute writes its text and parameters onto the caller's command,
 * reads at most the first matching row, closes the reader and returns null when nothing matched.
 */
using System.Data.SqlClient;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    /// <summary>
    /// Retrieve the assessment a user made for the specified response.
    /// </summary>
    public class AssessmentFromUserForResponseQuery : ISingleEntityQuery<Assessment>
    {
        // private variables

        private int _userId = 0;
        private int _responseId = 0;

        // constructors

        public AssessmentFromUserForResponseQuery(int userId, int responseId)
        {
            _userId = userId;
            _responseId = responseId;
        }

        // public methods

        /// <summary>
        /// Execute the query and return the results.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <returns></returns>
        public Assessment Execute(SqlCommand command)
        {
            // declare the variables required
            Assessment assessment = null;

            // setup the command text
            command.CommandText = "SELECT ";
            // Columns are named explicitly and read back by these names below, so a column renamed
            // here must be renamed in the mapping too.
            command.CommandText += "    Id, ResponseId, UserId, AnswerToQuestion01, AnswerToQuestion02, AnswerToQuestion03, CreatedOn, ModifiedOn ";
            command.CommandText += "FROM ";
            command.CommandText += "    Assessments ";
            command.CommandText += "WHERE ";
            command.CommandText += "    ResponseId = @responseId AND UserId = @userId ";
            // Parameters are added to the caller's command, so it must not already hold @userId or
            // @responseId; their order doesn't matter because they are bound by name.
            command.Parameters.Add("@userId", System.Data.SqlDbType.Int).Value = _userId;
            command.Parameters.Add("@responseId", System.Data.SqlDbType.Int).Value = _responseId;

            // execute the command
            SqlDataReader dataReader = command.ExecuteReader();

            // read the assessment, if any
            if (!dataReader.IsClosed && dataReader.HasRows && dataReader.Read())
            {
                assessment = new Assessment();
                // Calling Value throws InvalidOperationException if the conversion yields no
                // value, so Id, ResponseId and UserId must be non-null; the answers below become
                // empty strings when NULL, since DBNull converts to an empty string.
                assessment.Id = DBValue.ToNullableInt(dataReader["Id"]).Value;
                assessment.Response = new Response { Id = DBValue.ToNullableInt(dataReader["ResponseId"]).Value };
                assessment.User = new User { Id = DBValue.ToNullableInt(dataReader["UserId"]).Value };
                assessment.AnswerToQuestion01 = dataReader["AnswerToQuestion01"].ToString();
                assessment.AnswerToQuestion02 = dataReader["AnswerToQuestion02"].ToString();
                assessment.AnswerToQuestion03 = dataReader["AnswerToQuestion03"].ToString();
                assessment.CreatedOn = DBValue.ToNullableDateTime(dataReader["CreatedOn"]);
                assessment.ModifiedOn = DBValue.ToNullableDateTime(dataReader["ModifiedOn"]);
            }
            // Closing the reader frees the connection for the next command run on it.
            dataReader.Close();

            // return the assessment
            return assessment;
        }
    }
}
