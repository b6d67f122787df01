/*
 * Produces workflow progress report items for one evaluation year, optionally limited to one
 * review type, by running a four-statement SQL batch and grouping the response rows in memory.
 * Execute loads departments, divisions, subdivisions and responses into DataTables in batch order.
 * For each department, each of its divisions and each division's subdivisions, it filters the
 * responses with DataTable.Select into six positions from "Not Started" to "Completed".
 * BuildWorkflowProgressReportItem turns every matched row into an item labelled with the level's
 * IDs and names and with the evaluation's review type.
 */
using System;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using SelfEvaluation.Helpers;
using System.Data;

namespace SelfEvaluation.Plugins.Priraria.Queries
{
    /// <summary>
    /// Yields one report item per response and matching position. A response is counted at
    /// department, division or subdivision level depending on which division and subdivision IDs
    /// are set for its type.
    /// </summary>
    public class WorkflowProgressReportItemsQuery : IEntityListQuery<WorkflowProgressReportItem>
    {
        /// <summary>
        /// Optional department filter; null returns all departments.
        /// </summary>
        private int? _departmentId = null;
        /// <summary>
        /// Optional division filter. A value also stops Execute from building the department-level
        /// rows.
        /// </summary>
        private int? _divisionId = null;
        /// <summary>
        /// Optional subdivision filter, applied only to the subdivision result set.
        /// </summary>
        private int? _subdivisionId = null;
        /// <summary>
        /// Compared with Evaluations.ReviewType; the literal "All" turns that filter off.
        /// </summary>
        private string _reviewType = "All";
        /// <summary>
        /// True keeps only Primary responses.
        /// </summary>
        private bool _excludeSecondary = false;
        private int _year = 0;

        /// <summary>
        /// Only stores the filters; no query runs until Execute.
        /// </summary>
        public WorkflowProgressReportItemsQuery(int? departmentId, int? divisionId, int? subdivisionId, string reviewType, bool excludeSecondary, int year)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _reviewType = reviewType;
            _excludeSecondary = excludeSecondary;
            _year = year;
        }

        /// <summary>
        /// Runs the batch on the caller's command, which needs an open connection for
        /// ExecuteReader, and returns the grouped items.
        /// </summary>
        public List<WorkflowProgressReportItem> Execute(SqlCommand command)
        {
            // Four SELECT statements in one batch; the reading code below expects exactly this
            // order.
            var sql = new StringBuilder();
            sql.Append("SELECT DISTINCT ");
            sql.Append("    dept.Id, dept.Name ");
            sql.Append("FROM ");
            sql.Append("    [priraria].Departments dept ");
            sql.Append("WHERE ");
            // A NULL parameter turns the condition into Id = Id, keeping all rows, while a value
            // keeps just that Id.
            sql.Append("    Id = ISNULL(@departmentId, Id) ");

            sql.Append("SELECT DISTINCT ");
            sql.Append("    div.Id, div.Name, div.DepartmentId ");
            sql.Append("FROM ");
            sql.Append("    [priraria].Divisions div ");
            sql.Append("WHERE ");
            sql.Append("    Id = ISNULL(@divisionId, Id) ");

            sql.Append("SELECT DISTINCT ");
            sql.Append("    subdiv.Id, subdiv.Name, subdiv.DivisionId ");
            sql.Append("FROM ");
            sql.Append("    [priraria].Subdivisions subdiv ");
            sql.Append("WHERE ");
            sql.Append("    Id = ISNULL(@subdivisionId, Id) ");

            // Response rows carry status, type, user placement, delegates, the current step user
            // and the evaluation's review type. The Select filters and the item builder read these
            // column names.
            sql.Append("SELECT ");
            sql.Append("    r.Status, r.ResponseType, u.Id AS UserId, u.FirstName, u.LastName, u.EmployeeNumber, u.UserType, ");
            // Aliased so the item builder can read it as EvaluationReviewType.
            sql.Append("    e.ReviewType AS EvaluationReviewType, ");
            sql.Append("    u.DepartmentId, u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
            sql.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            sql.Append("    pd.Id AS PrimaryDelegateId, ");
            sql.Append("    pd.FirstName AS PrimaryDelegateFirstName, ");
            sql.Append("    pd.LastName AS PrimaryDelegateLastName, ");
            sql.Append("    sd.Id AS SecondaryDelegateId, ");
            sql.Append("    sd.FirstName AS SecondaryDelegateFirstName, ");
            sql.Append("    sd.LastName AS SecondaryDelegateLastName, ");
            sql.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            sql.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            sql.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName ");
            sql.Append("FROM ");
            sql.Append("    [priraria].Responses r ");
            // These inner joins drop responses that have no matching evaluation or user.
            sql.Append("    INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            sql.Append("    INNER JOIN [priraria].Users u ON r.UserId = u.Id ");
            sql.Append("    LEFT OUTER JOIN [priraria].Users pd ON u.PrimaryDelegateId = pd.Id ");
            sql.Append("    LEFT OUTER JOIN [priraria].Users sd ON u.SecondaryDelegateId = sd.Id ");
            // Finds the step at the response's current WorkflowPosition in the user's workflow of
            // the same type. When no step matches, the step user columns are NULL.
            sql.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId ");
            sql.Append("        AND r.WorkflowPosition = ws.Position ");
            sql.Append("        AND r.ResponseType = ws.WorkflowType ");
            sql.Append("    LEFT OUTER JOIN [priraria].Users uStep ON ws.StepUserId = uStep.Id ");
            sql.Append("WHERE ");
            sql.Append("    e.Year = @year ");
            // With @reviewType 'All' every evaluation passes; with any other string, only
            // evaluations whose review type equals it pass.
            sql.Append("    AND (@reviewType = 'All' OR e.reviewType = @reviewType) ");
            // The bit at 0 passes every response; at 1 only 'Primary' responses pass.
            sql.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            sql.Append("ORDER BY ");
            sql.Append("    u.DepartmentId, u.PrimaryDivisionId, u.UserType");

            command.CommandText = sql.ToString();

            // The IDs and the year are bound through DBValue.FromNullableInt; the review type is
            // bound as NVARCHAR(50).
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentId);
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_divisionId);
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_subdivisionId);
            command.Parameters.Add("@reviewType", SqlDbType.NVarChar, 50).Value = _reviewType;
            command.Parameters.Add("@excludeSecondary", SqlDbType.Bit).Value = _excludeSecondary;
            command.Parameters.Add("@year", SqlDbType.Int).Value = DBValue.FromNullableInt(_year);

            // The reader starts on the department result set.
            var reader = command.ExecuteReader();

            var dtDept = new DataTable();
            // Load consumes a result set, advances to the next and closes the reader after the
            // last one. An empty set is skipped with NextResult instead, so each table stays
            // paired with its own SELECT. A skipped set leaves its DataTable without columns.
            if (!reader.IsClosed)
            {
                if (reader.HasRows)
                    dtDept.Load(reader);
                else
                    reader.NextResult();
            }

            var dtDiv = new DataTable();
            if (!reader.IsClosed)
            {
                if (reader.HasRows)
                    dtDiv.Load(reader);
                else
                    reader.NextResult();
            }

            var dtSubdiv = new DataTable();
            if (!reader.IsClosed)
            {
                if (reader.HasRows)
                    dtSubdiv.Load(reader);
                else
                    reader.NextResult();
            }

            // This is the last set, so nothing follows to skip to.
            var dtAll = new DataTable();
            if (!reader.IsClosed)
            {
                if (reader.HasRows)
                    dtAll.Load(reader);
            }

            // All data now sits in the DataTables, and the rest of Execute works in memory.
            reader.Close();

            var items = new List<WorkflowProgressReportItem>();
            // One pass per department, so each department's items stay together in the output.
            foreach (DataRow dept in dtDept.Rows)
            {                
                var departmentId = Convert.ToInt32(dept["Id"]);

                // A division table that was never loaded has no DepartmentId column to filter on,
                // so it counts as empty.
                var deptDivRows = dtDiv.Columns.Count == 0 ? new DataRow[0] : dtDiv.Select(string.Format("DepartmentId = {0}", departmentId));
                // Users with no division for their response type are reported at department level,
                // but only when no division filter is given.
                if (!_divisionId.HasValue)
                {
                    // Example: for departmentId 3 the filter picks responses whose Status is 'Not
                    // Started' and that are either Primary responses of department-3 users with no
                    // primary division or Secondary responses of department-3 users with no
                    // secondary division.
                    var usersNotStarted = dtAll.Select(string.Format(
                        "((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Not Started'",
                        departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersNotStarted, departmentId, dept["Name"].ToString(), null, null, null, null, "Not Started"));

                    // In Progress responses waiting at a step owned by the user themself count as
                    // "Started".
                    var usersStarted = dtAll.Select(string.Format(
                        "((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId",
                        departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersStarted, departmentId, dept["Name"].ToString(), null, null, null, null, "Started"));

                    // A step owned by another user of type Faculty means "At Delegate". The chief
                    // and chair positions follow the same pattern with their user types, and none
                    // of the three tests Status.
                    var usersAtFaculty = dtAll.Select(string.Format(
                        "((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId",
                        departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersAtFaculty, departmentId, dept["Name"].ToString(), null, null, null, null, "At Delegate"));

                    var usersAtDiv = dtAll.Select(string.Format(
                        "((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId",
                        departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersAtDiv, departmentId, dept["Name"].ToString(), null, null, null, null, "At Division Chief"));

                    var usersAtDept = dtAll.Select(string.Format(
                        "((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId",
                        departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersAtDept, departmentId, dept["Name"].ToString(), null, null, null, null, "At Department Chair"));

                    // "Completed" is decided by Status only.
                    var usersCompleted = dtAll.Select(string.Format(
                        "((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Completed'",
                        departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersCompleted, departmentId, dept["Name"].ToString(), null, null, null, null, "Completed"));
                }
                // With a division filter, only the department of that division finds rows here.
                if (deptDivRows.Length > 0)
                {
                    foreach (var div in deptDivRows)
                    {
                        var divisionId = Convert.ToInt32(div["Id"]);
                        // Placement follows the response type. A Secondary response is matched on
                        // SecondaryDivisionId, so a user whose secondary division is 8 shows that
                        // response under division 8 even when the primary division is elsewhere.
                        // Responses that have a subdivision of their type are left for the
                        // subdivision loop.
                        var usersNotStarted = dtAll.Select(string.Format(
                            "((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Not Started'",
                            divisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersNotStarted, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), null, null, "Not Started"));

                        var usersStarted = dtAll.Select(string.Format(
                            "((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId",
                            divisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersStarted, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), null, null, "Started"));

                        var usersAtFaculty = dtAll.Select(string.Format(
                            "((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId",
                            divisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersAtFaculty, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), null, null, "At Delegate"));

                        var usersAtDiv = dtAll.Select(string.Format(
                            "((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId",
                            divisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersAtDiv, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), null, null, "At Division Chief"));

                        var usersAtDept = dtAll.Select(string.Format(
                            "((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId",
                            divisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersAtDept, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), null, null, "At Department Chair"));

                        var usersCompleted = dtAll.Select(string.Format(
                            "((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Completed'",
                            divisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersCompleted, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), null, null, "Completed"));
                        
                        // Subdivisions belonging to this division; with a subdivision filter, only
                        // rows with the chosen Id are present.
                        var deptSubdivRows = dtSubdiv.Select(string.Format("DivisionId = {0}", divisionId));
                        // No subdivision rows at all means the subdivision level is skipped for
                        // this division.
                        if (dtSubdiv.Rows.Count == 0)
                        {
                            continue;
                        }
                        else
                        {
                            foreach (var subdiv in deptSubdivRows)
                            {
                                var subdivisionId = Convert.ToInt32(subdiv["Id"]);

                                // Only the subdivision ID and response type are matched;
                                // department and division labels come from the enclosing loops.
                                var usersNotStarted2 = dtAll.Select(string.Format(
                                    "((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'Not Started'",
                                    subdivisionId));
                                items.AddRange(BuildWorkflowProgressReportItem(usersNotStarted2, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), subdivisionId, subdiv["Name"].ToString(), "Not Started"));

                                var usersStarted2 = dtAll.Select(string.Format(
                                    "((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId",
                                    subdivisionId));
                                items.AddRange(BuildWorkflowProgressReportItem(usersStarted2, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), subdivisionId, subdiv["Name"].ToString(), "Started"));

                                var usersAtFaculty2 = dtAll.Select(string.Format(
                                    "((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId",
                                    subdivisionId));
                                items.AddRange(BuildWorkflowProgressReportItem(usersAtFaculty2, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), subdivisionId, subdiv["Name"].ToString(), "At Delegate"));

                                var usersAtDiv2 = dtAll.Select(string.Format(
                                    "((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId",
                                    subdivisionId));
                                items.AddRange(BuildWorkflowProgressReportItem(usersAtDiv2, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), subdivisionId, subdiv["Name"].ToString(), "At Division Chief"));

                                var usersAtDept2 = dtAll.Select(string.Format(
                                    "((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId",
                                    subdivisionId));
                                items.AddRange(BuildWorkflowProgressReportItem(usersAtDept2, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), subdivisionId, subdiv["Name"].ToString(), "At Department Chair"));

                                var usersCompleted2 = dtAll.Select(string.Format(
                                    "((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'Completed'",
                                    subdivisionId));
                                items.AddRange(BuildWorkflowProgressReportItem(usersCompleted2, departmentId, dept["Name"].ToString(), divisionId, div["Name"].ToString(), subdivisionId, subdiv["Name"].ToString(), "Completed"));
                            }
                        }
                    }
                }
            }

            // Order: department level first, then each division with its subdivisions, with the
            // six positions in fixed order within each level.
            return items;
        }

        /// <summary>
        /// Maps every row to one item. Callers pass the level's IDs, names and position; an empty
        /// array returns an empty list.
        /// </summary>
        private List<WorkflowProgressReportItem> BuildWorkflowProgressReportItem(DataRow[] rows, int? departmentId, string departmentName, int? divisionId, string divisionName, int? subdivisionId, string subdivisionName, string position)
        {
            var items = new List<WorkflowProgressReportItem>();

            foreach (var row in rows)
            {
                var item = new WorkflowProgressReportItem();
                item.DepartmentId = departmentId;
                item.DepartmentName = departmentName;
                item.DivisionId = divisionId;
                item.DivisionName = divisionName;
                item.SubdivisionId = subdivisionId;
                item.SubdivisionName = subdivisionName;
                item.Position = position;
                // The review type of the evaluation the response belongs to, read through the
                // EvaluationReviewType alias.
                item.ReviewType = row["EvaluationReviewType"].ToString();
                item.UserId = row["UserId"].ToNullableInt();
                // NULL name columns become empty strings through DBNull.ToString before reaching
                // ParseDisplayName.
                item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
                item.EmployeeNumber = row["EmployeeNumber"].ToString();
                item.UserType = row["UserType"].ToString();
                item.ResponseType = row["ResponseType"].ToString();
                item.StepUserDisplayName = User.ParseDisplayName(row["StepUserFirstName"].ToString(), row["StepUserLastName"].ToString());
                // Delegate columns come from left joins and may be NULL, so they are read with
                // ToNullableInt.
                item.PrimaryDelegateId = row["PrimaryDelegateId"].ToNullableInt();
                item.PrimaryDelegateDisplayName = User.ParseDisplayName(row["PrimaryDelegateFirstName"].ToString(), row["PrimaryDelegateLastName"].ToString());
                item.SecondaryDelegateId = row["SecondaryDelegateId"].ToNullableInt();
                item.SecondaryDelegateDisplayName = User.ParseDisplayName(row["SecondaryDelegateFirstName"].ToString(), row["SecondaryDelegateLastName"].ToString());

                items.Add(item);
            }

            return items;
        }
    }
}
