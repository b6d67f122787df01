/*
 * Finds the user whose UserType is 'Department Chair' in a given department and maps that row to a
 * User, or returns null if none exists. Execute appends its SQL to the command's existing
 * CommandText and adds the department parameter. The caller supplies the command and its
 * connection. The department, the divisions, the delegate and the alter ego are built as stubs
 * with only Id set.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
	public class DepartmentChairForDepartmentQuery : ISingleEntityQuery<User>
	{
		int _departmentId = 0;

		public DepartmentChairForDepartmentQuery(int departmentId)
		{
			_departmentId = departmentId;
		}

		public User Execute(SqlCommand command)
		{
			User user = null;

			// The += appends to whatever CommandText already holds, so the command is expected to
			// start empty.
			command.CommandText += "SELECT ";
			command.CommandText += "    usr.* ";
			command.CommandText += "FROM ";
			command.CommandText += "    Users usr ";
			command.CommandText += "WHERE ";
			command.CommandText += "    usr.UserType = 'Department Chair' AND usr.DepartmentId = @departmentId ";

			command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _departmentId;

			SqlDataReader reader = command.ExecuteReader();
			// With no ORDER BY, if several chairs match, only the first row returned is used, and
			// that row is in no fixed order.
			if (reader.Read())
			{
				user = new User();

				user.Id = DBValue.ToNullableInt(reader["Id"]).Value;
				user.Login = reader["Login"].ToString();
				user.FirstName = reader["FirstName"].ToString();
				user.LastName = reader["LastName"].ToString();
				user.Email = reader["Email"].ToString();

				// DepartmentId is read as required. The division, delegate and alter-ego columns
				// become null when they hold DBNull.
				user.Department = new Department { Id = DBValue.ToNullableInt(reader["DepartmentId"]).Value };
				user.PrimaryDivision = (reader["PrimaryDivisionId"] == DBNull.Value) ? null : new Division { Id = DBValue.ToNullableInt(reader["PrimaryDivisionId"]).Value };
				user.PrimaryDelegate = (reader["PrimaryDelegateId"] == DBNull.Value) ? null : new User { Id = DBValue.ToNullableInt(reader["PrimaryDelegateId"]).Value };
				user.SecondaryDivision = (reader["SecondaryDivisionId"] == DBNull.Value) ? null : new Division { Id = DBValue.ToNullableInt(reader["SecondaryDivisionId"]).Value };

				// A NULL text column becomes an empty string here, since DBNull.ToString() returns
				// "".
				user.UserType = reader["UserType"].ToString();
				user.ExcludeFromWorkflow = DBValue.ToBool(reader["ExcludeFromWorkflow"]);
				user.HospitalTitle = reader["HospitalTitle"].ToString();
				user.HospitalEffectiveDate = DBValue.ToNullableDateTime(reader["HospitalEffectiveDate"]);
				user.HospitalInactiveDate = DBValue.ToNullableDateTime(reader["HospitalInactiveDate"]);
				user.MedicalSchoolTitle = reader["MedicalSchoolTitle"].ToString();
				user.MedicalSchoolEffectiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolEffectiveDate"]);
				user.MedicalSchoolInactiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolInactiveDate"]);
				user.YearsInRank = DBValue.ToNullableInt(reader["YearsInRank"]);

				user.AlterEgo = (reader["AlterEgoId"] == DBNull.Value) ? null : new User { Id = DBValue.ToNullableInt(reader["AlterEgoId"]).Value };
			}

			// Null when no chair row was read.
			return user;
		}
	}
}
