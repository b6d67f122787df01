using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    /// <summary>
    /// Returns the first Division Chief whose primary division is the given one, or null. Only the
    /// columns read below are set.
    /// </summary>
    public class DivisionChiefForDivisionQuery : ISingleEntityQuery<User>
    {
        private int _divisionId = 0;

        public DivisionChiefForDivisionQuery(int divisionId)
        {
            this._divisionId = divisionId;
        }

        public User Execute(SqlCommand command)
        {
            User user = null;
            // The text is appended, so the command must arrive with empty CommandText and no
            // @divisionId parameter.
            command.CommandText += "SELECT ";
            command.CommandText += "    usr.* ";
            command.CommandText += "FROM ";
            command.CommandText += "    Users usr ";
            command.CommandText += "WHERE ";
            command.CommandText += "    usr.UserType = 'Division Chief' AND usr.PrimaryDivisionId = @divisionId ";

            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = _divisionId;

            // The using covers only the following if statement; the reader is disposed before user
            // is returned.
            using (SqlDataReader reader = command.ExecuteReader())
            if (reader.Read())
            {
                user = new User();
                // Same DBValue conversions as the other queries, called in extension-method form
                // on the column value.
                user.Id = reader["Id"].ToNullableInt().Value;
                user.Login = reader["Login"].ToString();
                user.FirstName = reader["FirstName"].ToString();
                user.LastName = reader["LastName"].ToString();
                user.Email = reader["Email"].ToString();
                // PrimaryDivisionId cannot be NULL given the WHERE clause. DepartmentId is read
                // with .Value, so it must be present.
                user.Department = new Department { Id = reader["DepartmentId"].ToNullableInt().Value };
                user.PrimaryDivision = new Division { Id = reader["PrimaryDivisionId"].ToNullableInt().Value };
                user.PrimaryDelegate = reader["PrimaryDelegateId"] == DBNull.Value ? null : new User { Id = reader["PrimaryDelegateId"].ToNullableInt().Value };
                user.SecondaryDivision = reader["SecondaryDivisionId"] == DBNull.Value ? null : new Division { Id = reader["SecondaryDivisionId"].ToNullableInt().Value };
                user.UserType = reader["UserType"].ToString();
                user.ExcludeFromWorkflow = reader["ExcludeFromWorkflow"].ToBool();
                // Prefixes are read here, so this user's full titles include them.
                user.HospitalTitlePrefix = reader["HospitalTitlePrefix"].ToString();
                user.HospitalTitle = reader["HospitalTitle"].ToString();
                user.HospitalEffectiveDate = reader["HospitalEffectiveDate"].ToNullableDateTime();
                user.HospitalInactiveDate = reader["HospitalInactiveDate"].ToNullableDateTime();
                user.MedicalSchoolTitlePrefix = reader["MedicalSchoolTitlePrefix"].ToString();
                user.MedicalSchoolTitle = reader["MedicalSchoolTitle"].ToString();
                user.MedicalSchoolEffectiveDate = reader["MedicalSchoolEffectiveDate"].ToNullableDateTime();
                user.MedicalSchoolInactiveDate = reader["MedicalSchoolInactiveDate"].ToNullableDateTime();
                user.YearsInRank = reader["YearsInRank"].ToNullableInt();
                user.AlterEgo = reader["AlterEgoId"] == DBNull.Value ? null : new User { Id = reader["AlterEgoId"].ToNullableInt().Value };
            }
            return user;
        }
    }
}
