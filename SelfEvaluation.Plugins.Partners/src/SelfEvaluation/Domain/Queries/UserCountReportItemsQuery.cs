/*
 * Builds a flat report of non-administrator users placed under their department, division and
 * subdivision, optionally limited to one unit of each kind and to primary appointments. Execute
 * sends four SELECT statements in one command and loads the result sets into DataTables in order:
 * departments, divisions, subdivisions, then users. It then joins them in memory with
 * DataTable.Select. For each department it emits the department chairs first, then, for each of
 * its divisions, the users appointed at division level, followed by the users of that division's
 * subdivisions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using System.Data.SqlClient;
using SelfEvaluation.Helpers;
using System.Data;

namespace SelfEvaluation.Domain.Queries
{
    /// <summary>
    /// Query for retrieving the count reports
    /// </summary>
    public class UserCountReportItemsQuery : IEntityListQuery<UserCountReportItem>
    {
        private int? _departmentId = null;
        private int? _divisionId = null;
        private int? _subdivisionId = null;
        /// <summary>
        /// When true, only the primary division and subdivision columns are matched, so secondary
        /// appointments produce no rows.
        /// </summary>
        private bool _excludeSecondary = false;

        public UserCountReportItemsQuery(int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _excludeSecondary = excludeSecondary;
        }

        public List<UserCountReportItem> Execute(SqlCommand command)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT DISTINCT ");
            query.Append("    dept.Id, dept.Name ");
            query.Append("FROM ");
            query.Append("    [partners].Departments dept ");
            query.Append("WHERE ");
            // A NULL parameter makes ISNULL fall back to Id, so every row matches, while a value
            // keeps only that row. The division and subdivision sets are filtered by their own id
            // only and are tied to a department later, in memory.
            query.Append("    Id = ISNULL(@departmentId, Id) ");
            query.Append("SELECT DISTINCT ");
            query.Append("    div.Id, div.Name, div.DepartmentId ");
            query.Append("FROM ");
            query.Append("    [partners].Divisions div ");
            query.Append("WHERE ");
            query.Append("    Id = ISNULL(@divisionId, Id) ");
            query.Append("SELECT DISTINCT ");
            query.Append("    subdiv.Id, subdiv.Name, subdiv.DivisionId ");
            query.Append("FROM ");
            query.Append("    [partners].Subdivisions subdiv ");
            query.Append("WHERE ");
            query.Append("    Id = ISNULL(@subdivisionId, Id) ");
            // Users are not filtered by the id parameters. Only the two administrator types are
            // left out, and users are matched to units in the loops below.
            query.Append("SELECT ");
            query.Append("    u.Id, u.FirstName, u.LastName, u.UserType, ");
            query.Append("    u.DepartmentId, u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
            query.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId ");
            query.Append("FROM ");
            query.Append("    [partners].Users u ");
            query.Append("WHERE ");
            query.Append("    u.UserType <> 'System Administrator' ");
            query.Append("    AND u.UserType <> 'Faculty Administrator' ");
            command.CommandText = query.ToString();
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentId);
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_divisionId);
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_subdivisionId);
            // DataTable.Load reads the current result set, then moves the reader to the next one
            // or closes it after the last. That is why each later block checks IsClosed before
            // loading.
            SqlDataReader reader = command.ExecuteReader();
            DataTable deptTable = new DataTable();
            if (!reader.IsClosed)
            {
                // When the department set has no rows, NextResult moves the reader on so that the
                // division set is the one loaded next.
                if (reader.HasRows)
                    deptTable.Load(reader);
                else
                    reader.NextResult();
            }

            DataTable divTable = new DataTable();
            if (!reader.IsClosed)
            {
                divTable.Load(reader);
            }

            DataTable subdivTable = new DataTable();
            if (!reader.IsClosed)
            {
                // As with departments, an empty subdivision set is skipped with NextResult so that
                // the user set is still the one loaded next.
                if (reader.HasRows)
                    subdivTable.Load(reader);
                else
                    reader.NextResult();
            }

            DataTable userTable = new DataTable();
            if (!reader.IsClosed)
            {
                userTable.Load(reader);
            }
            reader.Close();

            List<UserCountReportItem> results = new List<UserCountReportItem>();
            foreach (DataRow deptRow in deptTable.Rows)
            {
                // The department id is written into the filter expression. Only users of type
                // Department Chair in that department become department-level rows, and their
                // AppointmentType is always Primary.
                DataRow[] deptIdRows = userTable.Select(String.Format("DepartmentId = {0} AND UserType = 'Department Chair'", deptRow["Id"]));
                foreach (DataRow deptIdRow in deptIdRows)
                {
                    UserCountReportItem deptResultItemUser = new UserCountReportItem
                    {
                        DepartmentId = deptRow["Id"].ToNullableInt(),
                        DepartmentName = deptRow["Name"].ToString(),
                        UserId = deptIdRow["Id"].ToNullableInt(),
                        UserDisplayName = User.ParseDisplayName(deptIdRow["FirstName"].ToString(), deptIdRow["LastName"].ToString()),
                        UserType = deptIdRow["UserType"].ToString(),
                        AppointmentType = "Primary",
                    };
                    results.Add(deptResultItemUser);
                }
                // Divisions are matched to the department through their DepartmentId column. A
                // division kept by @divisionId that belongs to a department outside deptTable
                // therefore produces no rows.
                DataRow[] divRows = divTable.Select(String.Format("DepartmentId = {0}", deptRow["Id"]));
                foreach (DataRow divRow in divRows)
                {
                    DataRow[] divIdRows;
                    if (_excludeSecondary)
                    {
                        divIdRows = userTable.Select(String.Format("(PrimaryDivisionId = {0}) AND PrimarySubdivisionId IS NULL", divRow["Id"]));
                    }
                    else
                    {
                        // A user matches when either appointment is in this division without a
                        // subdivision. A user with both appointments at division level, in two
                        // loaded divisions, appears once under each.
                        divIdRows = userTable.Select(String.Format("(PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL) OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL)", divRow["Id"]));
                    }
                    foreach (DataRow divIdRow in divIdRows)
                    {
                        // AppointmentType compares this division's id with the user's primary
                        // division. For a user with PrimaryDivisionId 3 and SecondaryDivisionId 7,
                        // the row under division 3 is Primary and the row under division 7 is
                        // Secondary.
                        UserCountReportItem divResultItemUser = new UserCountReportItem
                        {
                            DepartmentId = deptRow["Id"].ToNullableInt(),
                            DepartmentName = deptRow["Name"].ToString(),
                            DivisionId = divRow["Id"].ToNullableInt(),
                            DivisionName = divRow["Name"].ToString(),
                            UserId = divIdRow["Id"].ToNullableInt(),
                            UserDisplayName = User.ParseDisplayName(divIdRow["FirstName"].ToString(), divIdRow["LastName"].ToString()),
                            UserType = divIdRow["UserType"].ToString(),
                            AppointmentType = (divRow["Id"].ToNullableInt() == divIdRow["PrimaryDivisionId"].ToNullableInt()) ? "Primary" : "Secondary",
                        };
                        results.Add(divResultItemUser);
                    }
                    // Subdivision rows are looked for only when the subdivision set loaded any
                    // rows.
                    if (subdivTable.Rows.Count > 0)
                    {
                        DataRow[] subdivRows = subdivTable.Select(String.Format("DivisionId = {0}", divRow["Id"]));
                        foreach (DataRow subdivRow in subdivRows)
                        {
                            DataRow[] subdivIdRows;
                            if (_excludeSecondary)
                            {
                                subdivIdRows = userTable.Select(String.Format("PrimarySubdivisionId = {0}", subdivRow["Id"]));
                            }
                            else
                            {
                                // Without the exclusion, a user matches by either subdivision
                                // column. The subdivision's own DivisionId already ties the match
                                // to the current division.
                                subdivIdRows = userTable.Select(String.Format("PrimarySubdivisionId = {0} OR SecondarySubdivisionId = {0}", subdivRow["Id"]));
                            }
                            foreach (DataRow subdivIdRow in subdivIdRows)
                            {
                                // AppointmentType is Primary when this subdivision is the user's
                                // primary subdivision, and Secondary otherwise.
                                UserCountReportItem subdivResultItemUser = new UserCountReportItem
                                {
                                    DepartmentId = deptRow["Id"].ToNullableInt(),
                                    DepartmentName = deptRow["Name"].ToString(),
                                    DivisionId = divRow["Id"].ToNullableInt(),
                                    DivisionName = divRow["Name"].ToString(),
                                    SubdivisionId = subdivRow["Id"].ToNullableInt(),
                                    SubdivisionName = subdivRow["Name"].ToString(),
                                    UserId = subdivIdRow["Id"].ToNullableInt(),
                                    UserDisplayName = User.ParseDisplayName(subdivIdRow["FirstName"].ToString(), subdivIdRow["LastName"].ToString()),
                                    UserType = subdivIdRow["UserType"].ToString(),
                                    AppointmentType = (subdivRow["Id"].ToNullableInt() == subdivIdRow["PrimarySubdivisionId"].ToNullableInt()) ? "Primary" : "Secondary",
                                };
                                results.Add(subdivResultItemUser);
                            }
                        }
                    }
                }
            }
            // The list keeps the nesting order of the loops and is not sorted further. A user can
            // appear more than once, once for each unit they match, for example as a chair and
            // again under a division.
            return results;
        }
    }
}
