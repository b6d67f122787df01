/*
 * Loads the users who may serve as delegates for a department: every conference leader, whatever
 * their department, plus the department chairs of the given department. Execute runs a single
 * SELECT and reads its rows one at a time with a forward-only reader. Each row becomes a User
 * whose department, divisions and primary delegate carry only their ids, not full entities.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Priraria.Queries
{
    /// <summary>
    /// Retrieves conference leader and department chair users as possible delegates for a given department.
    /// </summary>
    public class DelegatesForDepartmentQuery : IEntityListQuery<User>
    {
        /// <summary>
        /// Limits only the department chairs; conference leaders are returned for any department.
        /// </summary>
        private int _departmentId = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public DelegatesForDepartmentQuery(int departmentId)
        {
            _departmentId = departmentId;
        }

        /// <summary>
        /// Executes the query and returns its result.
        /// </summary>
        public List<User> Execute(SqlCommand command)
        {
            StringBuilder commandText = new StringBuilder();

            // The selected columns match, one for one, the fields read in the loop below.
            commandText.Append("SELECT ");
            commandText.Append("    dept.[Id] AS DepartmentId, divPrimary.[Id] AS PrimaryDivisionId, ");
            commandText.Append("    divSecondary.[Id] AS SecondaryDivisionId, usr.Id AS UserId, usr.Login, usr.FirstName, usr.LastName, usr.Email, ");
            commandText.Append("    usr.UserType, delPrimary.Id PrimaryDelegateId, ");
            commandText.Append("    usr.HmsRank, usr.HospitalEffectiveDate, usr.HospitalInactiveDate, ");
            commandText.Append("    usr.MedicalSchoolTitle, usr.MedicalSchoolEffectiveDate, usr.MedicalSchoolInactiveDate, usr.YearsInRank ");
            commandText.Append("FROM ");
            commandText.Append("    [priraria].Users usr ");
            // Departments, divisions and the delegate are left-joined, so a missing link gives
            // DBNull rather than dropping the user.
            commandText.Append("    LEFT OUTER JOIN [priraria].Departments dept ON dept.Id = usr.DepartmentId ");
            commandText.Append("    LEFT OUTER JOIN [priraria].Divisions divPrimary ON divPrimary.Id = usr.PrimaryDivisionId ");
            commandText.Append("    LEFT OUTER JOIN [priraria].Divisions divSecondary ON divSecondary.Id = usr.SecondaryDivisionId ");
            commandText.Append("    LEFT OUTER JOIN [priraria].Users delPrimary ON delPrimary.Id = usr.PrimaryDelegateId ");
            commandText.Append("WHERE ");
            // AND binds tighter than OR, so the department test applies to chairs only: leaders
            // from every department match, chairs only from @departmentId.
            commandText.Append("    usr.UserType = 'Conference Leader' OR (usr.UserType = 'Department Chair' AND usr.DepartmentId = @departmentId) ");

            command.CommandText = commandText.ToString();
            command.Parameters.Add("@departmentId", System.Data.SqlDbType.Int).Value = _departmentId;

            SqlDataReader reader = command.ExecuteReader();

            List<User> users = new List<User>();

            // Each row becomes one User, in the order the server returns them.
            while (reader.Read())
            {
                User item = new User();

                // Id, Department and PrimaryDivision read .Value, so each returned row needs
                // non-null UserId, DepartmentId and PrimaryDivisionId values or
                // InvalidOperationException is thrown.
                item.Id = DBValue.ToNullableInt(reader["UserId"]).Value;
                item.Login = reader["Login"].ToString();
                item.FirstName = reader["FirstName"].ToString();
                item.LastName = reader["LastName"].ToString();
                item.Email = reader["Email"].ToString();
                item.Department = new Department() { Id = DBValue.ToNullableInt(reader["DepartmentId"]).Value };
                item.PrimaryDivision = new Division() { Id = DBValue.ToNullableInt(reader["PrimaryDivisionId"]).Value };
                // The primary delegate and the secondary division are set only when their id is
                // present, and are null otherwise.
                item.PrimaryDelegate = DBValue.ToNullableInt(reader["PrimaryDelegateId"]).HasValue ? new User() { Id = DBValue.ToNullableInt(reader["PrimaryDelegateId"]).Value } : null;
                item.SecondaryDivision = DBValue.ToNullableInt(reader["SecondaryDivisionId"]).HasValue ? new Division() { Id = DBValue.ToNullableInt(reader["SecondaryDivisionId"]).Value } : null;
                item.UserType = reader["UserType"].ToString();
                item.HmsRank = reader["HmsRank"].ToString();
                // Dates and YearsInRank stay nullable, so empty columns come through as null.
                item.HospitalEffectiveDate = DBValue.ToNullableDateTime(reader["HospitalEffectiveDate"]);
                item.HospitalInactiveDate = DBValue.ToNullableDateTime(reader["HospitalInactiveDate"]);
                item.MedicalSchoolTitle = reader["MedicalSchoolTitle"].ToString();
                item.MedicalSchoolEffectiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolEffectiveDate"]);
                item.MedicalSchoolInactiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolInactiveDate"]);
                item.YearsInRank = DBValue.ToNullableInt(reader["YearsInRank"]);

                users.Add(item);
            }

            return users;
        }
    }
}
