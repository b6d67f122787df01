using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Queries
{
    /// <summary>
    /// Returns a department by id with at least one division
    /// </summary>
    public class DepartmentByIdQuery : ISingleEntityQuery<Department>
    {
        private int _departmentId = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="DepartmentByIdQuery"/> class.
        /// </summary>
        /// <param name="departmentId">The department id.</param>
        public DepartmentByIdQuery(int departmentId)
        {
            _departmentId = departmentId;
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        public Department Execute(SqlCommand command)
        {
            // Stays null, and is returned as null, when no department has the given id.
            Department temporaryDepartment = null;

            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT ");
            sql.Append(" dept.Id AS DepartmentId, dept.Name DepartmentName, ");
            sql.Append(" div.Id AS DivisionId, div.Name AS DivisionName ");
            sql.Append("FROM ");
            sql.Append("    Departments dept");
            // The outer join keeps a department with no divisions: it comes back as one row with
            // null division columns.
            sql.Append("    LEFT OUTER JOIN Divisions div ON div.DepartmentId = dept.Id ");
            sql.Append("WHERE ");
            sql.Append("    dept.Id = @departmentId ");

            command.CommandText = sql.ToString();

            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _departmentId;

            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // if department for the results has not been initialized
                    if (temporaryDepartment == null)
                    {
                        temporaryDepartment = new Department();
                        temporaryDepartment.Id = Convert.ToInt32(reader["DepartmentId"]);
                        temporaryDepartment.Name = reader["DepartmentName"].ToString();
                    }

                    // if there is a division add it
                    if (reader["DivisionId"] != DBNull.Value)
                    {
                        Division temporaryDivision = new Division();

                        temporaryDivision.Id = Convert.ToInt32(reader["DivisionId"]);
                        temporaryDivision.Name = reader["DivisionName"].ToString();

                        temporaryDepartment.AddDivision(temporaryDivision);
                    }
                }
            }

            return temporaryDepartment;
        }
    }
}
