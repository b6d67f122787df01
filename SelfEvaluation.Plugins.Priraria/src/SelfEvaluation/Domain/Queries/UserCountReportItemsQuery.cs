/*
 * Builds a flat report of users grouped by department, division and subdivision. Execute sends
 * four SELECTs in one batch (departments, divisions, subdivisions, users), each narrowed by an
 * optional id or review-type filter, loads each into a DataTable and nests them in memory. For
 * each department it adds the chairs, then per division the users attached directly to it, then
 * the users of each of its subdivisions. Each row records whether the placement comes from a
 * primary or a secondary appointment, and excludeSecondary keeps only primary placements.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Queries
{
    /// <summary>
    /// Retrieves user count data for reports
    /// </summary>
    public class UserCountReportItemsQuery : IEntityListQuery<UserCountReportItem>
    {
        private int? _departmentId = null;
        private int? _divisionId = null;
        private int? _subdivisionId = null;
        /// <summary>
        /// When true, users are placed only by their primary division or subdivision.
        /// </summary>
        private bool _excludeSecondary = false;
        /// <summary>
        /// Compared in SQL with "All", "Full" and "Abbreviated"; any other value matches no user.
        /// </summary>
        private string _reviewType = "All";

        /// <summary>
        /// Constructor
        /// </summary>
        public UserCountReportItemsQuery(int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, string reviewType)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _excludeSecondary = excludeSecondary;
            _reviewType = reviewType;
        }

        /// <summary>
        /// Execute the query
        /// </summary>
        public List<UserCountReportItem> Execute(SqlCommand command)
        {
            StringBuilder commandText = new StringBuilder();

            //departments
            commandText.Append("SELECT DISTINCT ");
            commandText.Append("    dept.Id, dept.Name ");
            commandText.Append("FROM ");
            commandText.Append("    [priraria].Departments dept ");
            commandText.Append("WHERE ");
            commandText.Append("    Id = ISNULL(@departmentId, Id) ");

            //divisions
            commandText.Append("SELECT DISTINCT ");
            commandText.Append("    div.Id, div.Name, div.DepartmentId ");
            commandText.Append("FROM ");
            commandText.Append("    [priraria].Divisions div ");
            commandText.Append("WHERE ");
            // The division and subdivision filters are independent of the department filter; rows
            // from other departments are simply never reached by the nesting loops.
            commandText.Append("    Id = ISNULL(@divisionId, Id) ");

            //subdivisions
            commandText.Append("SELECT DISTINCT ");
            commandText.Append("    subdiv.Id, subdiv.Name, subdiv.DivisionId ");
            commandText.Append("FROM ");
            commandText.Append("    [priraria].Subdivisions subdiv ");
            commandText.Append("WHERE ");
            commandText.Append("    Id = ISNULL(@subdivisionId, Id) ");

            //users
            commandText.Append("SELECT ");
            commandText.Append("    u.Id, u.FirstName, u.LastName, u.UserType, ");
            commandText.Append("    u.DepartmentId, u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
            commandText.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId ");
            commandText.Append("FROM ");
            commandText.Append("    [priraria].Users u ");
            commandText.Append("WHERE ");
            // Both administrator types are left out of every grouping.
            commandText.Append("    u.UserType <> 'System Administrator' ");
            commandText.Append("    AND u.UserType <> 'Faculty Administrator' ");
            // For example "Full" keeps users with AbbreviatedReview = 0, "Abbreviated" those with
            // 1, and "All" keeps both.
            commandText.Append("    AND (@reviewType = 'All' OR (@reviewType = 'Full' AND u.AbbreviatedReview = 0) OR (@reviewType = 'Abbreviated' AND u.AbbreviatedReview = 1)) ");

            command.CommandText = commandText.ToString();
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentId);
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_divisionId);
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_subdivisionId);
            command.Parameters.Add("@reviewType", SqlDbType.NVarChar, 50).Value = _reviewType;

            SqlDataReader reader = command.ExecuteReader();

            DataTable dtDepartments = new DataTable();
            // DataTable.Load moves on to the next result set by itself; when a set is empty Load
            // is skipped, so NextResult moves on manually to keep the four tables matched to their
            // statements.
            if (!reader.IsClosed)
            {
                if (reader.HasRows) dtDepartments.Load(reader);
                else reader.NextResult();
            }

            DataTable dtDivisions = new DataTable();
            if (!reader.IsClosed)
            {
                // Load on an empty set still moves the reader on to the next statement.
                dtDivisions.Load(reader);
            }

            DataTable dtSubdivisions = new DataTable();
            if (!reader.IsClosed)
            {
                if (reader.HasRows) dtSubdivisions.Load(reader);
                else reader.NextResult();
            }

            DataTable dtUsers = new DataTable();
            if (!reader.IsClosed)
            {
                dtUsers.Load(reader);
            }

            // All four tables are filled at this point, so the reader is no longer needed.
            reader.Close();

            //build the list (in order by department)
            List<UserCountReportItem> items = new List<UserCountReportItem>();

            // Departments drive the output order; divisions and users not reached from a loaded
            // department do not appear.
            foreach (DataRow dept in dtDepartments.Rows)
            {
                //add chairs
                DataRow[] chairRows = dtUsers.Select(string.Format("DepartmentId = {0} AND UserType = 'Department Chair'", dept["Id"]));
                // Chairs come first in each department and are matched by DepartmentId and user
                // type alone, so a chair with a matching division shows up again further down.
                foreach (DataRow chairRow in chairRows)
                {
                    UserCountReportItem item = new UserCountReportItem()
                    {
                        DepartmentId = dept["Id"].ToNullableInt(),
                        DepartmentName = dept["Name"].ToString(),
                        UserId = chairRow["Id"].ToNullableInt(),
                        UserDisplayName = User.ParseDisplayName(chairRow["FirstName"].ToString(), chairRow["LastName"].ToString()),
                        UserType = chairRow["UserType"].ToString(),
                        AppointmentType = "Primary"//chairs have a primary appointment by definition
                    };
                    items.Add(item);
                }

                //add division level users
                DataRow[] divRows = dtDivisions.Select(string.Format("DepartmentId = {0}", dept["Id"]));
                // Division rows are chosen by their DepartmentId.
                foreach (DataRow divRow in divRows)
                {
                    //get users having the selected division only (primary or secondary)
                    DataRow[] userRows = new DataRow[0];
                    // Only users with no subdivision for that appointment count as direct division
                    // members; for example a user with PrimaryDivisionId 5 and SecondaryDivisionId
                    // 7, both with no subdivision, is listed under 5 and, unless excludeSecondary,
                    // under 7 as well.
                    if (_excludeSecondary) userRows = dtUsers.Select(string.Format("(PrimaryDivisionId = {0}) AND PrimarySubdivisionId IS NULL", divRow["Id"]));
                    else userRows = dtUsers.Select(string.Format("(PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL) OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL)", divRow["Id"]));

                    foreach (DataRow userRow in userRows)
                    {
                        // Labelled Primary when this division is the user's primary division, so a
                        // user whose primary and secondary are the same division gets Primary on
                        // both rows.
                        UserCountReportItem item = new UserCountReportItem()
                        {
                            DepartmentId = dept["Id"].ToNullableInt(),
                            DepartmentName = dept["Name"].ToString(),
                            DivisionId = divRow["Id"].ToNullableInt(),
                            DivisionName = divRow["Name"].ToString(),
                            UserId = userRow["Id"].ToNullableInt(),
                            UserDisplayName = User.ParseDisplayName(userRow["FirstName"].ToString(), userRow["LastName"].ToString()),
                            UserType = userRow["UserType"].ToString(),
                            AppointmentType = (divRow["Id"].ToNullableInt() == userRow["PrimaryDivisionId"].ToNullableInt()) ? "Primary" : "Secondary"
                        };
                        items.Add(item);
                    }

                    //add subdivision level users
                    if (dtSubdivisions.Rows.Count > 0)
                    {
                        // Subdivisions are nested under the current division by DivisionId.
                        DataRow[] subdivRows = dtSubdivisions.Select(string.Format("DivisionId = {0}", divRow["Id"]));
                        foreach (DataRow subdivRow in subdivRows)
                        {
                            //get users having the selected subdivision only (primary or secondary)
                            DataRow[] userRows2 = new DataRow[0];
                            // A subdivision user is matched by subdivision id alone, whatever
                            // division ids the user row holds.
                            if (_excludeSecondary) userRows2 = dtUsers.Select(string.Format("PrimarySubdivisionId = {0}", subdivRow["Id"]));
                            else userRows2 = dtUsers.Select(string.Format("PrimarySubdivisionId = {0} OR SecondarySubdivisionId = {0}", subdivRow["Id"]));

                            foreach (DataRow userRow in userRows2)
                            {
                                // Primary when this subdivision is the user's primary subdivision,
                                // otherwise Secondary.
                                UserCountReportItem item = new UserCountReportItem()
                                {
                                    DepartmentId = dept["Id"].ToNullableInt(),
                                    DepartmentName = dept["Name"].ToString(),
                                    DivisionId = divRow["Id"].ToNullableInt(),
                                    DivisionName = divRow["Name"].ToString(),
                                    SubdivisionId = subdivRow["Id"].ToNullableInt(),
                                    SubdivisionName = subdivRow["Name"].ToString(),
                                    UserId = userRow["Id"].ToNullableInt(),
                                    UserDisplayName = User.ParseDisplayName(userRow["FirstName"].ToString(), userRow["LastName"].ToString()),
                                    UserType = userRow["UserType"].ToString(),
                                    AppointmentType = (subdivRow["Id"].ToNullableInt() == userRow["PrimarySubdivisionId"].ToNullableInt()) ? "Primary" : "Secondary"
                                };
                                items.Add(item);
                            }
                        }
                    }
                }
            }

            // Rows come out grouped by department, then by division, with each division's direct
            // users ahead of its subdivision users.
            return items;
        }
    }
}
