/*
 * Builds workflow progress report rows for one evaluation year by sending one batch of four SELECT
 * statements and classifying the returned responses in memory. Execute loads departments,
 * divisions, subdivisions and responses into four DataTables in that order. It then walks
 * department, division and subdivision, and at each level runs six DataTable.Select filters that
 * sort responses into the positions "Not Started", "Started", "At Delegate", "At Division Chief",
 * "At Department Chair" and "Completed". BuildWorkflowProgressReportItem turns each matching row
 * into one WorkflowProgressReportItem labelled with the level it was found at. The class holds
 * only its constructor filters, which Execute binds as parameters on the command it is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;
using NHibernate.Criterion;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    /// <summary>
    /// Queries the database for the Workflow Progress report information.
    /// </summary>
    public class WorkflowProgressReportItemsQuery : IEntityListQuery<WorkflowProgressReportItem>
    {
        /// <summary>
        /// A null value makes the department query return every department.
        /// </summary>
        private int? _departmentId = null;
        /// <summary>
        /// Besides narrowing the division result set, a value here stops Execute from building the
        /// department-level rows for users without a division.
        /// </summary>
        private int? _divisionId = null;
        /// <summary>
        /// Only narrows the subdivision result set, so users without a subdivision are still
        /// reported at division level.
        /// </summary>
        private int? _subdivisionId = null;
        /// <summary>
        /// When true, the SQL keeps only responses whose ResponseType is 'Primary'.
        /// </summary>
        private bool _excludeSecondary = false;
        /// <summary>
        /// Matched against Evaluations.Year. Unlike the three IDs, it is always bound and always
        /// filters.
        /// </summary>
        private int _year = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowProgressReportItemsQuery"/> class.
        /// </summary>
        /// <param name="departmentId">Optional department ID.</param>
        /// <param name="divisionId">Optional division ID.</param>
        /// <param name="subdivisionId">Optional subdivision ID.</param>
        /// <param name="excludeSecondary">Indicates whether or not to exclude Secondary evaluations.</param>
        /// <param name="year">Evaluation year.</param>
        public WorkflowProgressReportItemsQuery(int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, int year)
        {
            // The values are stored unchecked, and nothing touches the database until Execute
            // runs.
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _excludeSecondary = excludeSecondary;
            _year = year;
        }

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="command">SqlCommand with valid connection.</param>
        /// <returns>List of <see cref="WorkflowProgressReportItem"/>.</returns>
        public List<WorkflowProgressReportItem> Execute(SqlCommand command)
        {
            // The four statements run as one batch and are read back in order, so adding, removing
            // or reordering a SELECT shifts every DataTable below onto the wrong result set.
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT ");
            sb.Append("    dept.Id, dept.Name ");
            sb.Append("FROM ");
            sb.Append("    [partners].Departments dept ");
            sb.Append("WHERE ");
            // ISNULL turns a NULL parameter into Id = Id, so every row with a non-null Id passes,
            // while a value such as 4 keeps only Id 4. Divisions and subdivisions use the same
            // pattern.
            sb.Append("    Id = ISNULL(@departmentId, Id) ");
            sb.Append("SELECT DISTINCT ");
            sb.Append("    div.Id, div.Name, div.DepartmentId ");
            sb.Append("FROM ");
            sb.Append("    [partners].Divisions div ");
            sb.Append("WHERE ");
            sb.Append("    Id = ISNULL(@divisionId, Id) ");
            sb.Append("SELECT DISTINCT ");
            sb.Append("    subdiv.Id, subdiv.Name, subdiv.DivisionId ");
            sb.Append("FROM ");
            sb.Append("    [partners].Subdivisions subdiv ");
            sb.Append("WHERE ");
            sb.Append("    Id = ISNULL(@subdivisionId, Id) ");
            // Returns one row per response of the year, with the user's placement in both
            // hierarchies, the two delegates and the user at the response's current step. The
            // Select filters and BuildWorkflowProgressReportItem read these column names.
            sb.Append("SELECT ");
            sb.Append("    r.Id AS ResponseId, r.Status, r.ResponseType, u.Id AS UserId, u.FirstName, u.LastName, u.EmployeeNumber, u.UserType, ");
            sb.Append("    u.DepartmentId, u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
            sb.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            sb.Append("    pd.Id AS PrimaryDelegateId, ");
            sb.Append("    pd.FirstName AS PrimaryDelegateFirstName, ");
            sb.Append("    pd.LastName AS PrimaryDelegateLastName, ");
            sb.Append("    sd.Id AS SecondaryDelegateId, ");
            sb.Append("    sd.FirstName AS SecondaryDelegateFirstName, ");
            sb.Append("    sd.LastName AS SecondaryDelegateLastName, ");
            sb.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            sb.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            sb.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName ");
            sb.Append("FROM ");
            sb.Append("    [partners].Responses r ");
            // Responses with no matching evaluation or user are dropped by these inner joins.
            sb.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            sb.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            // Left joins keep users without delegates; the delegate columns are then NULL.
            sb.Append("    LEFT OUTER JOIN [partners].Users pd ON u.PrimaryDelegateId = pd.Id ");
            sb.Append("    LEFT OUTER JOIN [partners].Users sd ON u.SecondaryDelegateId = sd.Id ");
            // The step is matched on the response's user, its current WorkflowPosition and its
            // ResponseType, so a user's Primary and Secondary responses can sit at different
            // steps. When no step matches, StepUserId and StepUserType are NULL.
            sb.Append("    LEFT OUTER JOIN [partners].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId ");
            sb.Append("        AND r.WorkflowPosition = ws.Position ");
            sb.Append("        AND r.ResponseType = ws.WorkflowType ");
            sb.Append("    LEFT OUTER JOIN [partners].Users uStep ON ws.StepUserId = uStep.Id ");
            sb.Append("WHERE ");
            sb.Append("    e.Year = @year ");
            // With the bit at 0 the whole condition is true; at 1 only 'Primary' responses remain.
            sb.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            sb.Append("ORDER BY ");
            sb.Append("    u.DepartmentId, u.PrimaryDivisionId, u.UserType");

            command.CommandText = sb.ToString();
            // The optional IDs and the year are bound through DBValue.FromNullableInt; the bit is
            // bound from the boolean field directly.
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentId);
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_divisionId);
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_subdivisionId);
            command.Parameters.Add("@excludeSecondary", SqlDbType.Bit).Value = _excludeSecondary;
            command.Parameters.Add("@year", SqlDbType.Int).Value = DBValue.FromNullableInt(_year);
            // The reader starts on the first result set, the departments.
            SqlDataReader reader = command.ExecuteReader();
            DataTable dtDepartments = new DataTable();

            // DataTable.Load reads the current result set, moves the reader to the next one and
            // closes it after the last. An empty set is not loaded, so NextResult is called by
            // hand to keep the next table paired with its own SELECT. A skipped set leaves its
            // DataTable with no columns at all.
            if (!reader.IsClosed)
            {
                if (reader.HasRows)
                    dtDepartments.Load(reader);
                else
                    reader.NextResult();
            }

            DataTable dtDivisions = new DataTable();

            if (!reader.IsClosed)
            {
                if (reader.HasRows)
                    dtDivisions.Load(reader);
                else
                    reader.NextResult();
            }

            DataTable dtSubdivisions = new DataTable();

            if (!reader.IsClosed)
            {
                if (reader.HasRows)
                    dtSubdivisions.Load(reader);
                else
                    reader.NextResult();
            }

            // The response set is last, so an empty one has no following set to skip to.
            DataTable dtResponses = new DataTable();

            if (!reader.IsClosed)
            {
                if (reader.HasRows)
                {
                    dtResponses.Load(reader);
                }
            }

            // All data is in the DataTables by now, so the reader is closed before the in-memory
            // grouping.
            reader.Close();

            List<WorkflowProgressReportItem> items = new List<WorkflowProgressReportItem>();

            // No columns means the response set was empty. Select filters naming columns such as
            // DepartmentId would throw on such a table, so an empty list is returned.
            if (dtResponses.Columns.Count == 0)
            {
                return items;
            }

            // Departments drive the output order: all items of one department come before the next
            // department's.
            foreach (DataRow dr in dtDepartments.Rows)
            {
                int departmentId = Convert.ToInt32(dr["Id"]);
                // An unloaded division table has no DepartmentId column, so it is treated as
                // having no divisions rather than being filtered.
                DataRow[] departmentDivisions = dtDivisions.Columns.Count == 0 ? new DataRow[0] : dtDivisions.Select(string.Format("DepartmentId = {0}", departmentId));

                // Department-level rows are users with no division for the response type, and they
                // are built only when no division filter is set.
                if (!_divisionId.HasValue)
                {
                    // Select users with no divisions
                    DataRow[] usersDoesNotStartedAtDivision = dtResponses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Not Started'", departmentId));
                    // Worked example: departmentId 3 yields the filter "DepartmentId = 3 AND
                    // PrimaryDivisionId IS NULL AND ResponseType = 'Primary'" (or its Secondary
                    // form). A Primary response of a user in department 3 with no primary division
                    // and Status 'Not Started' then gives one item with null division and
                    // subdivision.
                    items.AddRange(BuildWorkflowProgressReportItem(usersDoesNotStartedAtDivision, departmentId, dr["Name"].ToString(), null, null, null, null, "Not Started"));

                    // "Started" means the response is In Progress and still sits at a step owned
                    // by its own user (UserId = StepUserId).
                    DataRow[] usersNotCompletingAtDivision = dtResponses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId", departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersNotCompletingAtDivision, departmentId, dr["Name"].ToString(), null, null, null, null, "Started"));

                    // The three "At ..." positions depend on the step user's type and on the step
                    // user being someone other than the response's user. Unlike the other
                    // positions, these filters do not test Status.
                    DataRow[] usersWaitingAtDelegateAtDivision = dtResponses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId", departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersWaitingAtDelegateAtDivision, departmentId, dr["Name"].ToString(), null, null, null, null, "At Delegate"));

                    DataRow[] usersWaitingAtDivisionChiefAtDivision = dtResponses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId", departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersWaitingAtDivisionChiefAtDivision, departmentId, dr["Name"].ToString(), null, null, null, null, "At Division Chief"));

                    DataRow[] usersWaitingAtDepartmentChairAtDivision = dtResponses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId", departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersWaitingAtDepartmentChairAtDivision, departmentId, dr["Name"].ToString(), null, null, null, null, "At Department Chair"));

                    // "Completed" depends on Status alone, whatever the step columns hold.
                    DataRow[] usersComplete = dtResponses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Completed'", departmentId));
                    items.AddRange(BuildWorkflowProgressReportItem(usersComplete, departmentId, dr["Name"].ToString(), null, null, null, null, "Completed"));
                }
                // With a division filter, dtDivisions holds only that division, so only the
                // department it belongs to finds rows here.
                if (departmentDivisions.Length > 0)
                {
                    foreach (DataRow padr in departmentDivisions)
                    {
                        int primaryDivisionId = Convert.ToInt32(padr["Id"]);

                        // Select users with no subdivisions
                        DataRow[] usersDoesNotStartedAtSubdivision = dtResponses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Not Started'", primaryDivisionId));
                        // Each response is placed by the division for its own type. A user with
                        // primary division 5 and secondary division 8 shows the Primary response
                        // under 5 and the Secondary one under 8. Only responses with no
                        // subdivision for that type are counted here; the rest appear in the
                        // subdivision loop.
                        items.AddRange(BuildWorkflowProgressReportItem(usersDoesNotStartedAtSubdivision, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), null, null, "Not Started"));

                        DataRow[] usersNotCompletingAtPrimaryDelegate = dtResponses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId", primaryDivisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersNotCompletingAtPrimaryDelegate, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), null, null, "Started"));

                        DataRow[] usersWaitingAtDelegateAtPrimaryDivision = dtResponses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId", primaryDivisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersWaitingAtDelegateAtPrimaryDivision, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), null, null, "At Delegate"));

                        DataRow[] usersWaitingAtDivisionChiefAtPrimaryDivision = dtResponses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId", primaryDivisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersWaitingAtDivisionChiefAtPrimaryDivision, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), null, null, "At Division Chief"));

                        DataRow[] usersWaitingAtDepartmentChairAtPrimaryDivision = dtResponses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId", primaryDivisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersWaitingAtDepartmentChairAtPrimaryDivision, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), null, null, "At Department Chair"));

                        DataRow[] usersCompleteAtPrimaryDivision = dtResponses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Completed'", primaryDivisionId));
                        items.AddRange(BuildWorkflowProgressReportItem(usersCompleteAtPrimaryDivision, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), null, null, "Completed"));

                        // No subdivision rows (including a set that was never loaded and so has no
                        // DivisionId column) means the subdivision level is skipped for every
                        // division.
                        if (dtSubdivisions.Rows.Count == 0)
                        {
                            continue;
                        }

                        // Only subdivisions of the current division are visited, so a subdivision
                        // filter that names a subdivision of another division gives this division
                        // none.
                        DataRow[] primaryDivisionSubdivisions = dtSubdivisions.Select(string.Format("DivisionId = {0}", primaryDivisionId));

                        foreach (DataRow padisdr in primaryDivisionSubdivisions)
                        {
                            int primarySubdivisionId = Convert.ToInt32(padisdr["Id"]);

                            // Select users with divisions and subdivisions
                            DataRow[] usersDoesNotStartedAtSubdivisionPrimary = dtResponses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'Not Started'", primarySubdivisionId));
                            // Rows are matched by subdivision ID and response type only; the
                            // department and division IDs and names come from the enclosing loops,
                            // not from the row.
                            items.AddRange(BuildWorkflowProgressReportItem(usersDoesNotStartedAtSubdivisionPrimary, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), primarySubdivisionId, padisdr["Name"].ToString(), "Not Started"));

                            DataRow[] usersNotCompletingAtSubdivisionDelegatePrimary = dtResponses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId", primarySubdivisionId));
                            items.AddRange(BuildWorkflowProgressReportItem(usersNotCompletingAtSubdivisionDelegatePrimary, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), primarySubdivisionId, padisdr["Name"].ToString(), "Started"));

                            DataRow[] usersWaitingAtDelegateAtSubdivisionPrimary = dtResponses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId", primarySubdivisionId));
                            items.AddRange(BuildWorkflowProgressReportItem(usersWaitingAtDelegateAtSubdivisionPrimary, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), primarySubdivisionId, padisdr["Name"].ToString(), "At Delegate"));

                            DataRow[] usersWaitingForDivisionChiefAtSubdivisionPrimary = dtResponses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId", primarySubdivisionId));
                            items.AddRange(BuildWorkflowProgressReportItem(usersWaitingForDivisionChiefAtSubdivisionPrimary, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), primarySubdivisionId, padisdr["Name"].ToString(), "At Division Chief"));

                            DataRow[] usersWaitingForDepartmentChairAtSubdivisionPrimary = dtResponses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId", primarySubdivisionId));
                            items.AddRange(BuildWorkflowProgressReportItem(usersWaitingForDepartmentChairAtSubdivisionPrimary, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), primarySubdivisionId, padisdr["Name"].ToString(), "At Department Chair"));

                            DataRow[] usersCompleteAtSubdivisionPrimary = dtResponses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'Completed'", primarySubdivisionId));
                            items.AddRange(BuildWorkflowProgressReportItem(usersCompleteAtSubdivisionPrimary, departmentId, dr["Name"].ToString(), primaryDivisionId, padr["Name"].ToString(), primarySubdivisionId, padisdr["Name"].ToString(), "Completed"));
                        }
                    }
                }
            }

            // Items follow loop order: per department, the department level first, then each
            // division followed by its subdivisions. Within each level the six positions come in
            // fixed order.
            return items;
        }

        /// <summary>
        /// Turns each filtered row into one report item. The hierarchy IDs, names and position
        /// label come from the caller and everything else from the row; an empty rows array gives
        /// an empty list.
        /// </summary>
        private List<WorkflowProgressReportItem> BuildWorkflowProgressReportItem(DataRow[] rows, int? departmentId, string departmentName, int? divisionId, string divisionName, int? subdivisionId, string subdivisionName, string position)
        {
            List<WorkflowProgressReportItem> items = new List<WorkflowProgressReportItem>();

            foreach (DataRow dr in rows)
            {
                WorkflowProgressReportItem item = new WorkflowProgressReportItem();
                item.DepartmentId = departmentId;
                item.DepartmentName = departmentName;
                item.DivisionId = divisionId;
                item.DivisionName = divisionName;
                item.SubdivisionId = subdivisionId;
                item.SubdivisionName = subdivisionName;
                item.Position = position;
                // Delegate and step columns may be NULL because of the left joins, so IDs are read
                // through ToNullableInt.
                item.UserId = dr["UserId"].ToNullableInt();
                // Names are read with ToString, so a NULL column reaches ParseDisplayName as an
                // empty string.
                item.UserDisplayName = User.ParseDisplayName(dr["FirstName"].ToString(), dr["LastName"].ToString());
                item.EmployeeNumber = dr["EmployeeNumber"].ToString();
                item.UserType = dr["UserType"].ToString();
                // ResponseId is read from the r.Id alias in the response query.
                item.ResponseId = dr["ResponseId"].ToNullableInt();
                item.ResponseType = dr["ResponseType"].ToString();
                item.StepUserDisplayName = User.ParseDisplayName(dr["StepUserFirstName"].ToString(), dr["StepUserLastName"].ToString());
                item.PrimaryDelegateId = dr["PrimaryDelegateId"].ToNullableInt();
                item.PrimaryDelegateDisplayName = User.ParseDisplayName(dr["PrimaryDelegateFirstName"].ToString(), dr["PrimaryDelegateLastName"].ToString());
                item.SecondaryDelegateId = dr["SecondaryDelegateId"].ToNullableInt();
                item.SecondaryDelegateDisplayName = User.ParseDisplayName(dr["SecondaryDelegateFirstName"].ToString(), dr["SecondaryDelegateLastName"].ToString());

                items.Add(item);
            }

            return items;
        }
    }
}
