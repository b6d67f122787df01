/*
 * Loads the users whose PrimaryDelegateId equals a given user Id, using a caller-supplied
 * SqlCommand. The constructor stores the Id. Execute sets the command's text and parameter, reads
 * every row, and maps each one into a User. The related department, divisions, delegate and alter
 * ego are stubs that carry only an Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    public class DirectlyRelatedUsersQuery : IEntityListQuery<User>
    {
        #region fields

        private int _userId = 0;

        #endregion

        public DirectlyRelatedUsersQuery(int userId)
        {
            this._userId = userId;
        }
        public List<User> Execute(SqlCommand command)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ");
            query.Append("    u.* ");
            query.Append("FROM ");
            query.Append("    Users u ");
            query.Append("WHERE ");
            query.Append("    u.PrimaryDelegateId = @userId ");

            command.CommandText = query.ToString();
            // The Id goes in as a typed parameter rather than in the SQL text. The command and its
            // connection belong to the caller, which must already have opened the connection.
            command.Parameters.Add("@userId", SqlDbType.Int).Value = this._userId;

            // Execute the command and user reader
            SqlDataReader reader = command.ExecuteReader();
            List<User> userList = new List<User>();

            while (reader.Read())
            {
                User user = new User();
                // Id, DepartmentId, PrimaryDivisionId and PrimaryDelegateId are read with .Value,
                // so each row is expected to have them set. SecondaryDivisionId and AlterEgoId are
                // checked for DBNull first and become null instead.
                user.Id = DBValue.ToNullableInt(reader["Id"]).Value;
                // Text columns use ToString, so a DBNull column becomes an empty string rather
                // than null.
                user.Login = reader["Login"].ToString();
                user.FirstName = reader["FirstName"].ToString();
                user.LastName = reader["LastName"].ToString();
                user.Email = reader["Email"].ToString();
                user.Department = new Department { Id = DBValue.ToNullableInt(reader["DepartmentId"]).Value };
                user.PrimaryDivision = new Division { Id = DBValue.ToNullableInt(reader["PrimaryDivisionId"]).Value };
                // The WHERE clause matches only rows with PrimaryDelegateId = @userId, so this
                // stub's Id always equals the Id passed to the constructor.
                user.PrimaryDelegate = new User { Id = DBValue.ToNullableInt(reader["PrimaryDelegateId"]).Value };
                user.SecondaryDivision = reader["SecondaryDivisionId"] == DBNull.Value ? null : new Division { Id = DBValue.ToNullableInt(reader["SecondaryDivisionId"]).Value };
                user.UserType = reader["UserType"].ToString();
                user.ExcludeFromWorkflow = DBValue.ToBool(reader["ExcludeFromWorkflow"]);
                user.HospitalTitlePrefix = reader["HospitalTitlePrefix"].ToString();
                user.HospitalTitle = reader["HospitalTitle"].ToString();
                user.HospitalEffectiveDate = DBValue.ToNullableDateTime(reader["HospitalEffectiveDate"]);
                user.HospitalInactiveDate = DBValue.ToNullableDateTime(reader["HospitalInactiveDate"]);
                user.MedicalSchoolTitlePrefix = reader["MedicalSchoolTitlePrefix"].ToString();
                user.MedicalSchoolTitle = reader["MedicalSchoolTitle"].ToString();
                user.MedicalSchoolEffectiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolEffectiveDate"]);
                user.MedicalSchoolInactiveDate = DBValue.ToNullableDateTime(reader["MedicalSchoolInactiveDate"]);
                user.YearsInRank = DBValue.ToNullableInt(reader["YearsInRank"]);
                user.AlterEgo = reader["AlterEgoId"] == DBNull.Value ? null : new User() { Id = DBValue.ToNullableInt(reader["AlterEgoId"]).Value };
                userList.Add(user);
            }
            // Closing the reader before returning frees the caller's connection for its next
            // command.
            reader.Close();

            return userList;
        }
    }
}
