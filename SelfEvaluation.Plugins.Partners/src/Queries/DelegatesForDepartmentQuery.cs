/*
 * Lists the users who can act as delegates for one department: every 'Conference Leader' plus the
 * 'Department Chair' users of the given department. Each row becomes a User whose department,
 * divisions and primary delegate are new objects that carry only an Id.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class DelegatesForDepartmentQuery : IEntityListQuery<User>
    {
        #region Private Members
        private int _departmentId = 0;
        #endregion

        #region Public Methods
        public DelegatesForDepartmentQuery(int departmentId)
        {
            _departmentId = departmentId;
        }

        public List<User> Execute(SqlCommand command)
        {
            var builder = new StringBuilder();
            builder.Append("SELECT ");
            builder.Append("    dept.[Id] AS DepartmentId, divPrimary.[Id] AS PrimaryDivisionId, ");
            builder.Append("    divSecondary.[Id] AS SecondaryDivisionId, usr.Id AS UserId, usr.Login, usr.FirstName, usr.LastName, usr.Email, ");
            builder.Append("    usr.UserType, delPrimary.Id PrimaryDelegateId, ");
            builder.Append("    usr.ElrerexTitle, usr.HospitalEffectiveDate, usr.HospitalInactiveDate, ");
            builder.Append("    usr.MedicalSchoolTitle, usr.MedicalSchoolEffectiveDate, usr.MedicalSchoolInactiveDate, usr.YearsInRank ");
            builder.Append("FROM ");
            builder.Append("    [partners].Users usr ");
            builder.Append("    LEFT OUTER JOIN [partners].Departments dept ON dept.Id = usr.DepartmentId ");
            builder.Append("    LEFT OUTER JOIN [partners].Divisions divPrimary ON divPrimary.Id = usr.PrimaryDivisionId ");
            builder.Append("    LEFT OUTER JOIN [partners].Divisions divSecondary ON divSecondary.Id = usr.SecondaryDivisionId ");
            builder.Append("    LEFT OUTER JOIN [partners].Users delPrimary ON delPrimary.Id = usr.PrimaryDelegateId ");
            builder.Append("WHERE ");
            // The parentheses group the chair test with the department test, so conference leaders
            // are returned from every department. For example, department 5 yields all conference
            // leaders plus the chairs of department 5.
            builder.Append("    usr.UserType = 'Conference Leader' OR (usr.UserType = 'Department Chair' AND usr.DepartmentId = @departmentId) ");

            command.CommandText = builder.ToString();
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _departmentId;

            var list = new List<User>();
            // The using statement covers the whole while loop, so the reader is disposed once
            // every row has been read.
            using (SqlDataReader reader = command.ExecuteReader())
            while (reader.Read())
            {
                var item = new User();
                // The user id is read with .Value, so a row whose converted UserId is null throws
                // instead of being skipped.
                item.Id = DBValue.ToNullableInt(reader["UserId"]).Value;
                item.Login = reader["Login"].ToString();
                item.FirstName = reader["FirstName"].ToString();
                item.LastName = reader["LastName"].ToString();
                item.Email = reader["Email"].ToString();

                item.Department = new Department();
                // GetValueOrDefault turns a missing link into Id 0, so a user with no department
                // gets a Department with Id 0 rather than null. The same applies to the divisions
                // and the primary delegate below.
                item.Department.Id = DBValue.ToNullableInt(reader["DepartmentId"]).GetValueOrDefault();

                item.PrimaryDivision = new Division();
                item.PrimaryDivision.Id = DBValue.ToNullableInt(reader["PrimaryDivisionId"]).GetValueOrDefault();

                item.PrimaryDelegate = new User();
                item.PrimaryDelegate.Id = DBValue.ToNullableInt(reader["PrimaryDelegateId"]).GetValueOrDefault();

                item.SecondaryDivision = new Division();
                item.SecondaryDivision.Id = DBValue.ToNullableInt(reader["SecondaryDivisionId"]).GetValueOrDefault();
                item.UserType = reader["UserType"].ToString();

                item.ElrerexTitle = reader["ElrerexTitle"].ToString();
                item.HospitalEffectiveDate = DBValue.ToNullableDateTime(reader["HospitalEffectiveDate"]);
                item.HospitalInactiveDate = DBValue.ToNullableDateTime(reader["HospitalInactiveDate"]);
                item.MedicalSchoolTitle = reader["MedicalSchoolTitle"].ToString();
                item.MedicalSchoolEffectiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolEffectiveDate"]);
                item.MedicalSchoolInactiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolInactiveDate"]);
                item.YearsInRank = DBValue.ToNullableInt(reader["YearsInRank"]);

                list.Add(item);
            }

            return list;
        }
        #endregion
    }
}
