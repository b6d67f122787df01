/*
 * Returns a user followed by the users listed below them, as User objects whose related entities
 * carry only ids, sorted by RelativeLevel. Everything runs in one batch: it creates the session
 * temp table #Subordinates, seeds it with the requested user, and runs SubordinatesForUser, which
 * as a nested call can read and write that table. It then joins the table to Users and drops it.
 * The caller's command receives the batch text and its one parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Text;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    /// <summary>
    /// Retrieve a user and all of that user's subordinates, ordered by their level below the user.
    /// </summary>
    public class UserByIdAndSubordinatesQuery : IEntityListQuery<User>
    {
        // private variables

        private int _userId = 0;

        // constructors

        public UserByIdAndSubordinatesQuery(int userId)
        {
            _userId = userId;
        }

        // public methods

        /// <summary>
        /// Execute the query and return the results.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <returns></returns>
        public List<User> Execute(SqlCommand command)
        {
            // declare the variables required
            List<User> users = new List<User>();
            StringBuilder queryParts = new StringBuilder();

            // set up the command executor
            queryParts.Append("CREATE TABLE #Subordinates (UserId INT, DelegateId INT, RelativeLevel INT) ");
            // Seeding the user at RelativeLevel 0 with no delegate puts the requested user in the
            // result and sorts them ahead of any row with a positive level.
            queryParts.Append("INSERT INTO #Subordinates (UserId, DelegateId, RelativeLevel) VALUES (@userId, NULL, 0) ");
            queryParts.Append("EXEC SubordinatesForUser @userId ");
            queryParts.Append("SELECT ");
            // Every column read in the loop below comes from this wildcard, so each must exist in
            // Users under that exact name.
            queryParts.Append("    usr.* ");
            queryParts.Append("FROM ");
            queryParts.Append("    Users usr ");
            // Each #Subordinates row yields one result row, so a user id present twice in the
            // table comes back as two User objects.
            queryParts.Append("    INNER JOIN #Subordinates s ON usr.Id = s.UserId ");
            queryParts.Append("ORDER BY ");
            // Users at the same level come back in no guaranteed order.
            queryParts.Append("    s.RelativeLevel ASC ");
            // The temp table lasts as long as the session, so dropping it lets the same connection
            // run this query again; a second CREATE TABLE with the same name would fail.
            queryParts.Append("DROP TABLE #Subordinates ");

            // set the command query text
            command.CommandText = queryParts.ToString();            

            // add the parameters
            command.Parameters.Add("@userId", System.Data.SqlDbType.Int).Value = _userId;

            // execute the command
            SqlDataReader dataReader = command.ExecuteReader();

            // loop through the users
            while (dataReader.Read())
            {
                User user = new User();
                user.Id = DBValue.ToNullableInt(dataReader["Id"]).Value;
                user.Login = dataReader["Login"].ToString();
                user.FirstName = dataReader["FirstName"].ToString();
                user.LastName = dataReader["LastName"].ToString();
                user.Email = dataReader["Email"].ToString();
                user.Department = new Department { Id = DBValue.ToNullableInt(dataReader["DepartmentId"]).Value };
                user.PrimaryDivision = new Division { Id = DBValue.ToNullableInt(dataReader["PrimaryDivisionId"]).Value };
                // PrimaryDelegateId, like the other ids read through Value, must be non-null or
                // InvalidOperationException is thrown; AlterEgoId below is the exception because
                // it is checked first.
                user.PrimaryDelegate = new User { Id = DBValue.ToNullableInt(dataReader["PrimaryDelegateId"]).Value };
                user.SecondaryDivision = new Division { Id = DBValue.ToNullableInt(dataReader["SecondaryDivisionId"]).Value };
                user.UserType = dataReader["UserType"].ToString();
                user.ExcludeFromWorkflow = DBValue.ToBool(dataReader["ExcludeFromWorkflow"]);
                user.HospitalTitlePrefix = dataReader["HospitalTitlePrefix"].ToString();
                user.HospitalTitle = dataReader["HospitalTitle"].ToString();
                user.HospitalEffectiveDate = DBValue.ToNullableDateTime(dataReader["HospitalEffectiveDate"]);
                user.HospitalInactiveDate = DBValue.ToNullableDateTime(dataReader["HospitalInactiveDate"]);
                user.MedicalSchoolTitlePrefix = dataReader["MedicalSchoolTitlePrefix"].ToString();
                user.MedicalSchoolTitle = dataReader["MedicalSchoolTitle"].ToString();
                user.MedicalSchoolEffectiveDate = DBValue.ToNullableDateTime(dataReader["MedicalSchoolEffectiveDate"]);
                user.MedicalSchoolInactiveDate = DBValue.ToNullableDateTime(dataReader["MedicalSchoolInactiveDate"]);
                user.YearsInRank = DBValue.ToNullableInt(dataReader["YearsInRank"]);
                // A NULL AlterEgoId leaves AlterEgo null instead of building a User with an id.
                user.AlterEgo = dataReader["AlterEgoId"] == DBNull.Value ? null : new User { Id = DBValue.ToNullableInt(dataReader["AlterEgoId"]).Value };
                users.Add(user);
            }

            // return the users
            return users;
        }
    }
}
