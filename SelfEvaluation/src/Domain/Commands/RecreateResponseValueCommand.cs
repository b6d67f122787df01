/*
 * Inserts one response value row, either letting the database assign its Id or forcing the Id the
 * caller gives. The constructor only stores the values. Execute picks the statement from the
 * stored Id, builds the SQL, binds every value as a typed parameter and runs it on the command it
 * receives. The nullable values and the string pass through DBValue helpers before they are bound.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Commands
{
    public class RecreateResponseValueCommand : ICommand
    {
        private int _responseValueId;
        private int _responseId;
        private int _fieldId;
        private int _formObjectId;
        private int _evaluationId;
        private int? _intValue = 0;
        private string _stringValue;
        private bool? _boolValue;
        private DateTime? _dateTimeValue;
        private int? _choiceId;

        public RecreateResponseValueCommand(int responseValueId, int responseId, int fieldId, int formObjectId, 
            int evaluationId, int? intValue, string stringValue, bool? boolValue, DateTime? dateTimeValue, 
            int? choiceId)
        {
            _responseValueId = responseValueId;
            _responseId = responseId;
            _fieldId = fieldId;
            _formObjectId = formObjectId;
            _evaluationId = evaluationId;
            _intValue = intValue;
            _stringValue = stringValue;
            _boolValue = boolValue;
            _dateTimeValue = dateTimeValue;
            _choiceId = choiceId;
        }

        public void Execute(SqlCommand command)
        {
            var commandBuilder = new StringBuilder();
            // An Id of 0 means there is no Id to keep, so the row is inserted without the Id
            // column and the identity column supplies one. Any other Id, such as 5021, is written
            // exactly as given.
            if (_responseValueId == 0)
            {
                commandBuilder.Append("INSERT INTO ");
                commandBuilder.Append("    [priraria].[ResponseValues] (ResponseId, FieldId, FormObjectId, EvaluationId, IntValue, StringValue, BoolValue, DateTimeValue, ChoiceId) ");
                commandBuilder.Append("    VALUES(@responseId, @fieldId, @formObjectId, @evaluationId, @intValue, @stringValue, @boolValue, @dateTimeValue, @choiceId) ");
            }
            else
            {
                // Writing explicit Ids into the identity column needs IDENTITY_INSERT on. It is
                // turned off again in the same batch because only one table per session may have
                // it on.
                commandBuilder.Append("SET IDENTITY_INSERT [priraria].[ResponseValues] ON; ");

                commandBuilder.Append("INSERT INTO ");
                commandBuilder.Append("    [priraria].[ResponseValues] (Id, ResponseId, FieldId, FormObjectId, EvaluationId, IntValue, StringValue, BoolValue, DateTimeValue, ChoiceId) ");
                commandBuilder.Append("    VALUES(@responseValueId, @responseId, @fieldId, @formObjectId, @evaluationId, @intValue, @stringValue, @boolValue, @dateTimeValue, @choiceId) ");

                commandBuilder.Append("SET IDENTITY_INSERT[priraria].[ResponseValues] OFF; ");
            }

            command.CommandText = commandBuilder.ToString();
            command.Parameters.Add("@responseValueId", SqlDbType.Int).Value = _responseValueId;
            command.Parameters.Add("@responseId", SqlDbType.Int).Value = _responseId;
            command.Parameters.Add("@fieldId", SqlDbType.Int).Value = _fieldId;
            command.Parameters.Add("@formObjectId", SqlDbType.Int).Value = _formObjectId;
            command.Parameters.Add("@evaluationId", SqlDbType.Int).Value = _evaluationId;
            command.Parameters.Add("@intValue", SqlDbType.Int).Value = DBValue.FromNullableInt(_intValue);
            // StringValue is bound as NVarChar with no explicit size, so the parameter length
            // follows the string passed in.
            command.Parameters.Add("@stringValue", SqlDbType.NVarChar).Value = DBValue.FromString(_stringValue);
            command.Parameters.Add("@boolValue", SqlDbType.Bit).Value = DBValue.FromNullableBool(_boolValue);
            command.Parameters.Add("@dateTimeValue", SqlDbType.DateTime).Value = DBValue.FromNullableDateTime(_dateTimeValue);
            // ChoiceId is kept apart from the text in StringValue. The restore page fills it only
            // when it can match that text to a drop-down choice.
            command.Parameters.Add("@choiceId", SqlDbType.Int).Value = DBValue.FromNullableInt(_choiceId);

            command.ExecuteReader();
        }
    }
}
