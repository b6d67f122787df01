/*
 * Loads the users offered as delegates for one department: every Conference Leader regardless of
 * department, plus the Department Chairs of the given department. Because AND binds tighter than
 * OR in the WHERE clause, the department parameter restricts only the chairs. Each row becomes a
 * User whose department, divisions and primary delegate are stub objects carrying only an Id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Elrerex.Queries
{
    public class DelegatesForDepartmentQuery : IEntityListQuery<User>
    {
        private int _departmentId = 0;

        public DelegatesForDepartmentQuery(int departmentId)
        {
            _departmentId = departmentId;
        }

        public List<User> Execute(SqlCommand command)
        {
            #region Query

            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("SELECT ");
            sbQuery.Append("    dept.[Id] AS DepartmentId, divPrimary.[Id] AS PrimaryDivisionId, ");
            sbQuery.Append("    divSecondary.[Id] AS SecondaryDivisionId, usr.Id AS UserId, usr.Login, usr.FirstName, usr.LastName, usr.Email, ");
            sbQuery.Append("    usr.UserType, delPrimary.Id PrimaryDelegateId, ");
            sbQuery.Append("    usr.ElrerexTitle, usr.HospitalEffectiveDate, usr.HospitalInactiveDate, ");
            sbQuery.Append("    usr.MedicalSchoolTitle, usr.MedicalSchoolEffectiveDate, usr.MedicalSchoolInactiveDate, usr.YearsInRank ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    Users usr ");
            // Left joins keep users who lack a department, division or primary delegate; those Id
            // columns then come back NULL.
            sbQuery.Append("    LEFT OUTER JOIN Departments dept ON dept.Id = usr.DepartmentId ");
            sbQuery.Append("    LEFT OUTER JOIN Divisions divPrimary ON divPrimary.Id = usr.PrimaryDivisionId ");
            sbQuery.Append("    LEFT OUTER JOIN Divisions divSecondary ON divSecondary.Id = usr.SecondaryDivisionId ");
            sbQuery.Append("    LEFT OUTER JOIN Users delPrimary ON delPrimary.Id = usr.PrimaryDelegateId ");
            sbQuery.Append("WHERE ");
            sbQuery.Append("    usr.UserType = 'Conference Leader' OR (usr.UserType = 'Department Chair' AND usr.DepartmentId = @departmentId) ");
            command.CommandText = sbQuery.ToString();

            #endregion

            #region Parameters

            command.Parameters.Add("@departmentId", System.Data.SqlDbType.Int).Value = _departmentId;

            #endregion

            // Rows are read forward once, and the list follows whatever order the server returns,
            // since the query has no ORDER BY.
            SqlDataReader Reader = command.ExecuteReader();
            List<User> results = new List<User>();
            while (Reader.Read())
            {
                User delegateUser = new User();
                // UserId comes from the Users key, so .Value is taken directly; a NULL here would
                // throw InvalidOperationException.
                delegateUser.Id = SelfEvaluation.Helpers.DBValue.ToNullableInt(Reader["UserId"]).Value;
                delegateUser.Login = Reader["Login"].ToString();
                delegateUser.FirstName = Reader["FirstName"].ToString();
                delegateUser.LastName = Reader["LastName"].ToString();
                delegateUser.Email = Reader["Email"].ToString();
                // GetValueOrDefault turns a NULL related Id into 0, so these stub objects are
                // always created and never null, and Id 0 stands for a missing department,
                // division or delegate.
                delegateUser.Department = new Department { Id = SelfEvaluation.Helpers.DBValue.ToNullableInt(Reader["DepartmentId"]).GetValueOrDefault() };
                delegateUser.PrimaryDivision = new Division { Id = SelfEvaluation.Helpers.DBValue.ToNullableInt(Reader["PrimaryDivisionId"]).GetValueOrDefault() };
                delegateUser.PrimaryDelegate = new User { Id = SelfEvaluation.Helpers.DBValue.ToNullableInt(Reader["PrimaryDelegateId"]).GetValueOrDefault() };
                delegateUser.SecondaryDivision = new Division { Id = SelfEvaluation.Helpers.DBValue.ToNullableInt(Reader["SecondaryDivisionId"]).GetValueOrDefault() };
                delegateUser.UserType = Reader["UserType"].ToString();
	            delegateUser.ElrerexTitle = Reader["ElrerexTitle"].ToString();
                delegateUser.HospitalEffectiveDate = DBValue.ToNullableDateTime(Reader["HospitalEffectiveDate"]);
                delegateUser.HospitalInactiveDate = DBValue.ToNullableDateTime(Reader["HospitalInactiveDate"]);
	            delegateUser.MedicalSchoolTitle = Reader["MedicalSchoolTitle"].ToString();
	            delegateUser.MedicalSchoolEffectiveDate = DBValue.ToNullableDateTime(Reader["MedicalSchoolEffectiveDate"]);
                delegateUser.MedicalSchoolInactiveDate = DBValue.ToNullableDateTime(Reader["MedicalSchoolInactiveDate"]);
                // YearsInRank and the dates stay nullable, keeping NULL distinct from zero.
                delegateUser.YearsInRank = DBValue.ToNullableInt(Reader["YearsInRank"]);
                results.Add(delegateUser);
            }
            return results;
        }
    }
}
