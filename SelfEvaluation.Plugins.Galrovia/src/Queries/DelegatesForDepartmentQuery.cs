using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
	/// <summary>
	/// Defines the query used to return a collection of 'User' objects for all of the users who can act as delegates
	/// for a given department (conference leaders and the department's chairs).
	/// </summary>
	public class DelegatesForDepartmentQuery :
		IEntityListQuery<User>
	{
		private int _departmentId = 0;

		/// <summary>
		/// Constructor for the DelegatesForDepartmentQuery class.
		/// </summary>
		/// <param name="departmentId">The id of the department for which to query for users.</param>
		public DelegatesForDepartmentQuery(int departmentId)
		{
			_departmentId = departmentId;
		}

		/// <summary>
		/// Query for all of the conference leaders and the chairs of a given department.
		/// </summary>
		/// <param name="command">
		/// The SqlCommand object to use in running the query. The CommandText property, will be set
		/// by this class.
		/// </param>
		/// <returns></returns>
		public List<User> Execute(SqlCommand command)
		{
			// Build the query.
			StringBuilder queryText = new StringBuilder();

			queryText.Append("SELECT ");
			queryText.Append("    dept.[Id] AS DepartmentId, divPrimary.[Id] AS PrimaryDivisionId, ");
			queryText.Append("    divSecondary.[Id] AS SecondaryDivisionId, usr.Id AS UserId, usr.Login, usr.FirstName, usr.LastName, usr.Email, ");
			queryText.Append("    usr.UserType, delPrimary.Id PrimaryDelegateId, ");
			queryText.Append("    usr.HospitalTitle, usr.HospitalEffectiveDate, usr.HospitalInactiveDate, ");
			queryText.Append("    usr.MedicalSchoolTitle, usr.MedicalSchoolEffectiveDate, usr.MedicalSchoolInactiveDate, usr.YearsInRank ");
			queryText.Append("FROM ");
			queryText.Append("    Users usr ");
			queryText.Append("    LEFT OUTER JOIN Departments dept ON dept.Id = usr.DepartmentId ");
			queryText.Append("    LEFT OUTER JOIN Divisions divPrimary ON divPrimary.Id = usr.PrimaryDivisionId ");
			queryText.Append("    LEFT OUTER JOIN Divisions divSecondary ON divSecondary.Id = usr.SecondaryDivisionId ");
			queryText.Append("    LEFT OUTER JOIN Users delPrimary ON delPrimary.Id = usr.PrimaryDelegateId ");
			queryText.Append("WHERE ");
			// AND binds tighter than OR, so this returns conference leaders from every department
			// plus the chairs of @departmentId only. Example: a conference leader in department 2
			// is returned for departmentId 5.
			queryText.Append("    usr.UserType = 'Conference Leader' OR (usr.UserType = 'Department Chair' AND usr.DepartmentId = @departmentId) ");

			// Assign the query.
			command.CommandText = queryText.ToString();
			command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _departmentId;

			// Run the query.
			SqlDataReader reader = command.ExecuteReader();

			// Construct all of the instances.
			List<User> delegates = new List<User>();
			while (reader.Read())
			{
				User user = new User();
				// Nullable .Value throws if UserId comes back null.
				user.Id = DBValue.ToNullableInt(reader["UserId"]).Value;
				user.Login = reader["Login"].ToString();
				user.FirstName = reader["FirstName"].ToString();
				user.LastName = reader["LastName"].ToString();
				user.Email = reader["Email"].ToString();
				// A user with no department, division or delegate still gets a placeholder object
				// with Id 0, never a null reference.
				user.Department = new Department() { Id = DBValue.ToNullableInt(reader["DepartmentId"]).GetValueOrDefault() };
				user.PrimaryDivision = new Division() { Id = DBValue.ToNullableInt(reader["PrimaryDivisionId"]).GetValueOrDefault() };
				user.PrimaryDelegate = new User() { Id = DBValue.ToNullableInt(reader["PrimaryDelegateId"]).GetValueOrDefault() };
				user.SecondaryDivision = new Division() { Id = DBValue.ToNullableInt(reader["SecondaryDivisionId"]).GetValueOrDefault() };
				user.UserType = reader["UserType"].ToString();
				user.HospitalTitle = reader["HospitalTitle"].ToString();
				user.HospitalEffectiveDate = DBValue.ToNullableDateTime(reader["HospitalEffectiveDate"]);
				user.HospitalInactiveDate = DBValue.ToNullableDateTime(reader["HospitalInactiveDate"]);
				user.MedicalSchoolTitle = reader["MedicalSchoolTitle"].ToString();
				user.MedicalSchoolEffectiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolEffectiveDate"]);
				user.MedicalSchoolInactiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolInactiveDate"]);
				user.YearsInRank = DBValue.ToNullableInt(reader["YearsInRank"]);
				delegates.Add(user);
			}

			// Return the list of delegates.
			return delegates;
		}
	}
}
