using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace SelfEvaluation.Domain.Queries
{
    /// <summary>
    /// Gets all divisions in a given department.
    /// </summary>
    public class DivisionsInDepartmentQuery : IEntityListQuery<Division>
    {
        #region - Private Data Members -

        private int _departmentId = 0;

        #endregion

        #region - Construction -

        public DivisionsInDepartmentQuery(int departmentId)
        {
            _departmentId = departmentId;
        }

        #endregion

        public List<Division> Execute(SqlCommand command)
        {
            List<Division> divisionList = new List<Division>();

            // Build the SQL...
            command.CommandText += "SELECT ";
            command.CommandText += "    div.* ";
            command.CommandText += "FROM";
            command.CommandText += "    Divisions div ";
            command.CommandText += "WHERE ";
            command.CommandText += "    div.DepartmentId = @departmentId ";
            command.CommandText += "ORDER BY ";
            // Results are sorted by name; a department with no divisions yields an empty list, not
            // null.
            command.CommandText += "    div.Name ASC ";

            // Add the department ID...
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _departmentId;

            // Execute the query...
            SqlDataReader resultsReader = command.ExecuteReader();

            while (resultsReader.Read())
            {
                // Copy the next record from the DataTable into a Division object
                // and add it to the list of results...
                Division division = new Division();
                // Only Id and Name are filled and other Division members keep defaults; a null Id
                // would make .Value throw.
                division.Id = DBValue.ToNullableInt(resultsReader["Id"]).Value;
                division.Name = resultsReader["Name"].ToString();
                divisionList.Add(division);
            }

            return divisionList;
        }
    }
}
