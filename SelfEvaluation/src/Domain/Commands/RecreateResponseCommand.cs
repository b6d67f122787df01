/*
 * Reinserts one response row under an Id the caller chooses, so a response can come back under the
 * Id it had before. The constructor only stores the four values. Execute binds them as parameters
 * and runs the statements on the command it is handed.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Commands
{
    public class RecreateResponseCommand : ICommand
    {   
        private int _responseId;
        private int _evaluationId;
        private int _userId;
        private string _cvFileName = string.Empty;

        public RecreateResponseCommand(int responseId, int evaluationId, int userId, string cvFileName)
        {
            _responseId = responseId;
            _evaluationId = evaluationId;
            _userId = userId;
            _cvFileName = cvFileName;
        }

        public void Execute(SqlCommand command)
        {
            var commandBuilder = new StringBuilder();

            // IDENTITY_INSERT must be on for an explicit Id to be accepted. It is switched off
            // afterward because SQL Server lets only one table per session have it on.
            commandBuilder.Append("SET IDENTITY_INSERT [priraria].[Responses] ON; ");

            commandBuilder.Append("INSERT INTO ");
            commandBuilder.Append("    [priraria].[Responses] (Id, EvaluationId, UserId, Status, CvFileName, ResponseType) ");
            // Status and type are fixed literals, so every recreated response is written as a
            // completed primary response.
            commandBuilder.Append("    VALUES(@responseId, @evaluationId, @userId, 'Completed', @cvFileName, 'Primary') ");

            commandBuilder.Append("SET IDENTITY_INSERT[priraria].[Responses] OFF; ");

            command.CommandText = commandBuilder.ToString();
            command.Parameters.Add("@responseId", SqlDbType.Int).Value = _responseId;
            command.Parameters.Add("@evaluationId", SqlDbType.Int).Value = _evaluationId;
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _userId;
            command.Parameters.Add("@cvFileName", SqlDbType.VarChar, 255).Value = DBValue.FromString(_cvFileName);
            command.ExecuteReader();
        }
    }
}
