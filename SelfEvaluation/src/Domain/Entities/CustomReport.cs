/*
 * Defines two entities that persist through an ADO.NET SqlCommand supplied by the caller, who also
 * owns its connection and any transaction. CustomReportItem holds one report row: department,
 * division and subdivision ids and names, the user's display name, login and email, and a response
 * id and type. It can be filled and read, but both of its IEntity methods throw. AuditEntry writes
 * itself to the AuditEntries table. Save chooses UPDATE or INSERT from whether Id has a value and
 * stores Data as JSON. Each method adds its parameters to the command it is given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SelfEvaluation.Helpers;
using System.Data;

namespace SelfEvaluation.Domain.Entities
{
	/// <summary>
	/// The id fields are nullable, so a row can lack a department, division or subdivision id.
	/// </summary>
	public class CustomReportItem : IEntity
	{
		private int? _departmentId;
		private string _departmentName;
		private int? _divisionId;
		private string _divisionName;
		private int? _subdivisionId;
		private string _subdivisionName;
		private string _userDisplayName;
		private string _userLogin;
		private string _userEmail;
		private int _responseId;
		private string _responseType;

		public int? DepartmentId
		{
			get { return _departmentId; }
			set { _departmentId = value; }
		}

		public string DepartmentName
		{
			get { return _departmentName; }
			set { _departmentName = value; }
		}

		public int? DivisionId
		{
			get { return _divisionId; }
			set { _divisionId = value; }
		}

		public string DivisionName
		{
			get { return _divisionName; }
			set { _divisionName = value; }
		}

		public int? SubdivisionId
		{
			get { return _subdivisionId; }
			set { _subdivisionId = value; }
		}

		public string SubdivisionName
		{
			get { return _subdivisionName; }
			set { _subdivisionName = value; }
		}

		public string UserDisplayName
		{
			get { return _userDisplayName; }
			set { _userDisplayName = value; }
		}

		public string UserLogin
		{
			get { return _userLogin; }
			set { _userLogin = value; }
		}

		public string UserEmail
		{
			get { return _userEmail; }
			set { _userEmail = value; }
		}

		public int ResponseId
		{
			get { return _responseId; }
			set { _responseId = value; }
		}

		public string ResponseType
		{
			get { return _responseType; }
			set { _responseType = value; }
		}

		/// <summary>
		/// Writing is not supported: Save and Delete both throw NotSupportedException.
		/// </summary>
		public void Save(SqlCommand command)
		{
			throw new NotSupportedException();
		}

		public void Delete(SqlCommand command)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// An audit record of an action by a user at a time, with free-form data that Save stores as
	/// one JSON text column.
	/// </summary>
	public class AuditEntry : IEntity
	{
		private int? _id;
		private User _user;
		private string _action;
		private DateTime? _timestamp;
		private Dictionary<string, object> _data;

		public int? Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public User User
		{
			get { return _user; }
			set { _user = value; }
		}

		public string Action
		{
			get { return _action; }
			set { _action = value; }
		}

		public DateTime? Timestamp
		{
			get { return _timestamp; }
			set { _timestamp = value; }
		}

		public Dictionary<string, object> Data
		{
			get { return _data; }
			set { _data = value; }
		}

		public AuditEntry() { }

		public void Save(SqlCommand command)
		{
			StringBuilder sb = new StringBuilder();
			// A set Id means the row already exists and is updated. A null Id means a new row is
			// inserted.
			if (Id.HasValue)
			{
				sb.Append("UPDATE ");
				sb.Append("    AuditEntries ");
				sb.Append("SET ");
				sb.Append("    UserId = @userId, Action = @action, ");
				sb.Append("    Timestamp = @timestamp, Data = @data ");
				sb.Append("WHERE ");
				sb.Append("    Id = @auditEntryId ");
				// Selecting the id parameter lets ExecuteScalar return an id in the UPDATE branch
				// as it does after the INSERT.
				sb.Append("SELECT @auditEntryId ");
			}
			else
			{
				sb.Append("INSERT INTO ");
				sb.Append("    AuditEntries (UserId, Action, Timestamp, Data) ");
				sb.Append("VALUES ");
				sb.Append("    (@userId, @action, @timestamp, @data) ");
				// SCOPE_IDENTITY returns the identity value generated in the current scope, which
				// is the new row's id.
				sb.Append("SELECT SCOPE_IDENTITY() ");
			}

			command.Parameters.Add("@auditEntryId", SqlDbType.Int).Value = DBValue.FromNullableInt(Id);
			// An entry without a User stores a NULL UserId.
			command.Parameters.Add("@userId", SqlDbType.Int).Value = this.User != null ? DBValue.FromNullableInt(this.User.Id) : DBNull.Value;
			command.Parameters.Add("@action", SqlDbType.NVarChar, 50).Value = DBValue.FromString(Action);
			command.Parameters.Add("@timestamp", SqlDbType.DateTime).Value = DBValue.FromNullableDateTime(Timestamp);

			JsonSerializerSettings settings = new JsonSerializerSettings();
			// The camel-case resolver also camel-cases dictionary keys, so a key "UserName" is
			// written as "userName".
			settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
			command.Parameters.Add("@data", SqlDbType.Text).Value = JsonConvert.SerializeObject(Data, Newtonsoft.Json.Formatting.Indented, settings);

			command.CommandText = sb.ToString();
			// After an insert the entry holds its new id, so calling Save again takes the UPDATE
			// branch.
			this.Id = Convert.ToInt32(command.ExecuteScalar());
		}

		public void Delete(SqlCommand command)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("DELETE FROM ");
			sb.Append("    AuditEntries ");
			sb.Append("WHERE ");
			sb.Append("    Id = @auditEntryId ");

			command.CommandText = sb.ToString();
			// With a null Id the parameter is NULL, and "Id = NULL" matches no row under default
			// ANSI_NULLS, so nothing is deleted.
			command.Parameters.Add("@auditEntryId", SqlDbType.Int).Value = DBValue.FromNullableInt(Id);

			command.ExecuteNonQuery();
		}
	}
}
