/*
 * Loads a user together with that user's superiors in one SQL batch. The batch fills a temp table,
 * joins it to Users, and maps each row by hand into a User entity. It is built with a user id, and
 * Execute uses the SqlCommand the caller passes in. Execute sets that command's text, adds one
 * parameter and runs the reader, so the caller supplies the connection. The result is ordered by
 * relative level, and the requested user is given level 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using System.Text;

namespace SelfEvaluation.Domain.Queries
{
    public class UserByIdAndSuperiorsQuery : IEntityListQuery<User>
    {
        private int _userId = 0;

        public UserByIdAndSuperiorsQuery(int userId)
        {
            _userId = userId;
        }

        public List<User> Execute(SqlCommand command)
        {
            List<User> cUsers = new List<User>();
            StringBuilder commandTextBuilder = new StringBuilder();
            // The temp table is created in the same batch before the EXEC, so the stored
            // procedure, running in the same session, can see it.
            commandTextBuilder.Append("CREATE TABLE #Superiors (UserId INT, SubordinateId INT, RelativeLevel INT) ");
            commandTextBuilder.Append("EXEC SuperiorsForUser @userId ");
            // Adds the requested user with level 0 and no subordinate, so that user is part of the
            // join result alongside the rows from SuperiorsForUser.
            commandTextBuilder.Append("INSERT INTO #Superiors (UserId, SubordinateId, RelativeLevel) VALUES (@userId, NULL, 0) ");
            commandTextBuilder.Append("SELECT ");
            commandTextBuilder.Append("    usr.* ");
            commandTextBuilder.Append("FROM ");
            commandTextBuilder.Append("    Users usr ");
            commandTextBuilder.Append("    INNER JOIN #Superiors s ON usr.Id = s.UserId ");
            commandTextBuilder.Append("ORDER BY ");
            // Ascending level puts the level-0 row first when the procedure's rows have higher
            // levels. For example, levels 0, 1, 2 list the user, the direct superior, then the
            // next one up.
            commandTextBuilder.Append("    s.RelativeLevel ASC ");
            // Dropping the temp table at the end of the batch lets the same command be run again
            // in the session without a "table exists" error.
            commandTextBuilder.Append("DROP TABLE #Superiors ");

            command.CommandText = commandTextBuilder.ToString();
            // The single @userId parameter is used by both the EXEC and the INSERT.
            command.Parameters.Add("@userId", System.Data.SqlDbType.Int).Value = _userId;

            SqlDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                User cUser = new User();
                // Id is read through .Value, so a row whose Id converts to no int throws here
                // instead of yielding a user.
                cUser.Id = DBValue.ToNullableInt(reader["Id"]).Value;
                cUser.Login = reader["Login"].ToString();
                cUser.FirstName = reader["FirstName"].ToString();
                cUser.LastName = reader["LastName"].ToString();
                cUser.Email = reader["Email"].ToString();
                // Related Department, divisions and delegate are stubs carrying only an Id, and a
                // NULL column becomes Id 0 rather than a null reference.
                cUser.Department = new Department() { Id = reader["DepartmentId"] != DBNull.Value ? Convert.ToInt32(reader["DepartmentId"]) : 0 };
                cUser.PrimaryDivision = new Division() { Id = reader["PrimaryDivisionId"] != DBNull.Value ? Convert.ToInt32(reader["PrimaryDivisionId"]) : 0 };
                cUser.PrimaryDelegate = new User() { Id = reader["PrimaryDelegateId"] != DBNull.Value ? Convert.ToInt32(reader["PrimaryDelegateId"]) : 0 };
                cUser.SecondaryDivision = new Division() { Id = reader["SecondaryDivisionId"] != DBNull.Value ? Convert.ToInt32(reader["SecondaryDivisionId"]) : 0 };
                cUser.UserType = reader["UserType"].ToString();
                cUser.ExcludeFromWorkflow = DBValue.ToBool(reader["ExcludeFromWorkflow"]);
                cUser.HospitalTitlePrefix = reader["HospitalTitlePrefix"].ToString();
                cUser.HospitalTitle = reader["HospitalTitle"].ToString();
                cUser.HospitalEffectiveDate = DBValue.ToNullableDateTime(reader["HospitalEffectiveDate"]);
                cUser.HospitalInactiveDate = DBValue.ToNullableDateTime(reader["HospitalInactiveDate"]);
                cUser.MedicalSchoolTitlePrefix = reader["MedicalSchoolTitlePrefix"].ToString();
                cUser.MedicalSchoolTitle = reader["MedicalSchoolTitle"].ToString();
                cUser.MedicalSchoolEffectiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolEffectiveDate"]);
                cUser.MedicalSchoolInactiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolInactiveDate"]);
                cUser.YearsInRank = DBValue.ToNullableInt(reader["YearsInRank"]);
                // AlterEgo, unlike the other related users, stays null when its column is NULL
                // instead of becoming a stub with Id 0.
                cUser.AlterEgo = reader["AlterEgoId"] == DBNull.Value ? null : new User() { Id = DBValue.ToNullableInt(reader["AlterEgoId"]).Value };
                cUsers.Add(cUser);
            }

            // An id with no matching rows gives an empty list, not null.
            return cUsers;
        }
    }
}
