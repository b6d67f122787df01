/*
 * Produces the workflow progress report for one evaluation year. It sends a four-statement SQL
 * batch, then sorts the response rows in memory. The first three statements return the
 * departments, divisions and subdivisions allowed by the optional id filters. The fourth returns
 * each qualifying response with its submitter, both delegates and the user at the response's
 * current workflow position. Execute then walks department, division and subdivision in turn,
 * splits the responses for each unit into six stages with DataTable.Select, and turns each stage's
 * rows into report items through BuildWorkflowProgressReportItem.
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

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
    public class WorkflowProgressReportItemsQuery : IEntityListQuery<WorkflowProgressReportItem>
    {
        /// <summary>
        /// Filters are captured at construction and bound as SQL parameters in Execute; a null id
        /// means no filter at that level.
        /// </summary>
        private int? _departmentId = null;
        private int? _divisionId = null;
        private int? _subdivisionId = null;
        private bool _excludeSecondary = false;
        private int _year = 0;

        public WorkflowProgressReportItemsQuery(int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, int year)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _excludeSecondary = excludeSecondary;
            _year = year;
        }

        /// <summary>
        /// Each SELECT fills one DataTable in batch order, so the statement order here must match
        /// the order of the Load calls below.
        /// </summary>
        public List<WorkflowProgressReportItem> Execute(SqlCommand command)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT ");
            sb.Append("    dept.Id, dept.Name ");
            sb.Append("FROM ");
            sb.Append("    Departments dept ");
            sb.Append("WHERE ");
            // With a null parameter, ISNULL(@departmentId, Id) compares each row's Id with itself,
            // so every department is returned. The division and subdivision statements use the
            // same pattern.
            sb.Append("    Id = ISNULL(@departmentId, Id) ");
            sb.Append("SELECT DISTINCT ");
            sb.Append("    div.Id, div.Name, div.DepartmentId ");
            sb.Append("FROM ");
            sb.Append("    Divisions div ");
            sb.Append("WHERE ");
            // The division statement is not tied to @departmentId; divisions are matched to their
            // department later, in memory, by DepartmentId.
            sb.Append("    Id = ISNULL(@divisionId, Id) ");
            sb.Append("SELECT DISTINCT ");
            sb.Append("    subdiv.Id, subdiv.Name, subdiv.DivisionId ");
            sb.Append("FROM ");
            sb.Append("    Subdivisions subdiv ");
            sb.Append("WHERE ");
            sb.Append("    Id = ISNULL(@subdivisionId, Id) ");
            sb.Append("SELECT ");
            sb.Append("    r.Id AS ResponseId, r.Status, r.ResponseType, r.MeetingDate, ");
            sb.Append("    u.Id AS UserId, u.FirstName, u.LastName, u.UserType, ");
            sb.Append("    u.DepartmentId, u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
            sb.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            sb.Append("    pd.Id AS PrimaryDelegateId, ");
            sb.Append("    pd.FirstName AS PrimaryDelegateFirstName, ");
            sb.Append("    pd.LastName AS PrimaryDelegateLastName, ");
            sb.Append("    sd.Id AS SecondaryDelegateId, ");
            sb.Append("    sd.FirstName AS SecondaryDelegateFirstName, ");
            sb.Append("    sd.LastName AS SecondaryDelegateLastName, ");
            sb.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            sb.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType ");
            sb.Append("FROM ");
            sb.Append("    Responses r ");
            sb.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            sb.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
            sb.Append("    LEFT OUTER JOIN Users pd ON u.PrimaryDelegateId = pd.Id ");
            sb.Append("    LEFT OUTER JOIN Users sd ON u.SecondaryDelegateId = sd.Id ");
            // Joining WorkflowSteps on submitter, position and type finds the step the response
            // currently sits at. uStep is that step's user, and both are null when no step
            // matches.
            sb.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId ");
            sb.Append("        AND r.WorkflowPosition = ws.Position ");
            sb.Append("        AND r.ResponseType = ws.WorkflowType ");
            sb.Append("    LEFT OUTER JOIN Users uStep ON ws.StepUserId = uStep.Id ");
            sb.Append("WHERE ");
            sb.Append("    e.Year = @year ");
            // When @excludeSecondary is 1 only primary responses remain; 0 keeps both types.
            sb.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            // A response is kept only if its submitter is marked as requiring an evaluation of
            // that response's type.
            sb.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
            sb.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");
            sb.Append("ORDER BY ");
            sb.Append("    u.DepartmentId, u.PrimaryDivisionId, u.UserType");

            command.CommandText = sb.ToString();
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentId);
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_divisionId);
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_subdivisionId);
            command.Parameters.Add("@excludeSecondary", SqlDbType.Bit).Value = _excludeSecondary;
            command.Parameters.Add("@year", SqlDbType.Int).Value = DBValue.FromNullableInt(_year);

            SqlDataReader reader = command.ExecuteReader();

            DataTable departments = new DataTable();
            // DataTable.Load reads the current result set and advances the reader to the next one.
            // The IsClosed checks stop loading once the reader closes after the last set, leaving
            // any later tables empty.
            if (!reader.IsClosed)
            {
                departments.Load(reader);
            }

            DataTable divisions = new DataTable();
            if (!reader.IsClosed)
            {
                divisions.Load(reader);
            }

            DataTable subdivisions = new DataTable();
            if (!reader.IsClosed)
            {
                subdivisions.Load(reader);
            }

            DataTable responses = new DataTable();
            if (!reader.IsClosed)
            {
                responses.Load(reader);
            }

            reader.Close();

            List<WorkflowProgressReportItem> list = new List<WorkflowProgressReportItem>();

            // Output order is each department, then its divisions, then each division's
            // subdivisions, with the six stages in a fixed order at every level.
            foreach (DataRow dr in departments.Rows)
            {
                int deptId = Convert.ToInt32(dr["Id"]);

                // The department-level block covers users with no division for the response's
                // type. It runs only when no division filter was given.
                if (!_divisionId.HasValue)
                {
                    // users with no division
                    DataRow[] notStarted = responses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Not Started'", deptId));
                    list.AddRange(BuildWorkflowProgressReportItem(notStarted, deptId, dr["Name"].ToString(), null, null, null, null, "Not Started"));

                    // 'Started' means In Progress with the response still at the submitter's own
                    // step, found by matching UserId against StepUserId.
                    DataRow[] started = responses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId", deptId));
                    list.AddRange(BuildWorkflowProgressReportItem(started, deptId, dr["Name"].ToString(), null, null, null, null, "Started"));

                    // The three 'At' stages need a current step user other than the submitter
                    // whose UserType is Faculty, Division Chief or Department Chair. Status is not
                    // tested, and a step user of any other type falls into none of them.
                    DataRow[] delegate_ = responses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId", deptId));
                    list.AddRange(BuildWorkflowProgressReportItem(delegate_, deptId, dr["Name"].ToString(), null, null, null, null, "At Delegate"));

                    DataRow[] divisionChief = responses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId", deptId));
                    list.AddRange(BuildWorkflowProgressReportItem(divisionChief, deptId, dr["Name"].ToString(), null, null, null, null, "At Division Chief"));

                    DataRow[] departmentChair = responses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId", deptId));
                    list.AddRange(BuildWorkflowProgressReportItem(departmentChair, deptId, dr["Name"].ToString(), null, null, null, null, "At Department Chair"));

                    // Each stage is a separate Select. A row matching more than one filter is
                    // added once per filter it matches, and a row matching none is not reported.
                    DataRow[] completed = responses.Select(string.Format("((DepartmentId = {0} AND PrimaryDivisionId IS NULL AND ResponseType = 'Primary') OR (DepartmentId = {0} AND SecondaryDivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Completed'", deptId));
                    list.AddRange(BuildWorkflowProgressReportItem(completed, deptId, dr["Name"].ToString(), null, null, null, null, "Completed"));
                }

                // Divisions are matched to the current department in memory. Example: deptId 7
                // gives the filter 'DepartmentId = 7'.
                DataRow[] divs = divisions.Select(string.Format("DepartmentId = {0}", deptId));
                foreach (DataRow div in divs)
                {
                    int divId = Convert.ToInt32(div["Id"]);

                    // At division level, a response counts only if its division for its own type
                    // matches and its subdivision for that type is null. Rows with a subdivision
                    // are reported under that subdivision instead.
                    DataRow[] notStarted = responses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Not Started'", divId));
                    list.AddRange(BuildWorkflowProgressReportItem(notStarted, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), null, null, "Not Started"));

                    DataRow[] started = responses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId", divId));
                    list.AddRange(BuildWorkflowProgressReportItem(started, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), null, null, "Started"));

                    DataRow[] delegate_ = responses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId", divId));
                    list.AddRange(BuildWorkflowProgressReportItem(delegate_, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), null, null, "At Delegate"));

                    DataRow[] divisionChief = responses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId", divId));
                    list.AddRange(BuildWorkflowProgressReportItem(divisionChief, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), null, null, "At Division Chief"));

                    DataRow[] departmentChair = responses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId", divId));
                    list.AddRange(BuildWorkflowProgressReportItem(departmentChair, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), null, null, "At Department Chair"));

                    DataRow[] completed = responses.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND Status = 'Completed'", divId));
                    list.AddRange(BuildWorkflowProgressReportItem(completed, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), null, null, "Completed"));

                    // Subdivisions come from the already filtered table and are matched to their
                    // parent division.
                    DataRow[] subdivs = subdivisions.Select(string.Format("DivisionId = {0}", divId));
                    foreach (DataRow subdiv in subdivs)
                    {
                        int subdivId = Convert.ToInt32(subdiv["Id"]);

                        // Subdivision-level rows are matched only on the subdivision id for the
                        // response's type, without rechecking the division or department.
                        notStarted = responses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'Not Started'", subdivId));
                        list.AddRange(BuildWorkflowProgressReportItem(notStarted, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), subdivId, subdiv["Name"].ToString(), "Not Started"));

                        started = responses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'In Progress' AND UserId = StepUserId", subdivId));
                        list.AddRange(BuildWorkflowProgressReportItem(started, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), subdivId, subdiv["Name"].ToString(), "Started"));

                        delegate_ = responses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Faculty' AND UserId <> StepUserId", subdivId));
                        list.AddRange(BuildWorkflowProgressReportItem(delegate_, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), subdivId, subdiv["Name"].ToString(), "At Delegate"));

                        divisionChief = responses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Division Chief' AND UserId <> StepUserId", subdivId));
                        list.AddRange(BuildWorkflowProgressReportItem(divisionChief, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), subdivId, subdiv["Name"].ToString(), "At Division Chief"));

                        departmentChair = responses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND StepUserType = 'Department Chair' AND UserId <> StepUserId", subdivId));
                        list.AddRange(BuildWorkflowProgressReportItem(departmentChair, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), subdivId, subdiv["Name"].ToString(), "At Department Chair"));

                        completed = responses.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND Status = 'Completed'", subdivId));
                        list.AddRange(BuildWorkflowProgressReportItem(completed, deptId, dr["Name"].ToString(), divId, div["Name"].ToString(), subdivId, subdiv["Name"].ToString(), "Completed"));                        
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Turns each matched row into one item. The item carries the caller's unit ids, unit names
        /// and stage label, plus submitter, response and delegate fields read from the row.
        /// </summary>
        private List<WorkflowProgressReportItem> BuildWorkflowProgressReportItem(DataRow[] rows, 
            int? departmentId, string departmentName, 
            int? divisionId, string divisionName, 
            int? subdivisionId, string subdivisionName,
            string position)
        {
            List<WorkflowProgressReportItem> list = new List<WorkflowProgressReportItem>();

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
                // Id and date columns are read through the nullable conversion helpers, since
                // delegate ids from the outer joins and the meeting date can be DBNull.
                item.UserId = dr["UserId"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(dr["FirstName"].ToString(), dr["LastName"].ToString());
                item.UserType = dr["UserType"].ToString();
                item.ResponseId = dr["ResponseId"].ToNullableInt();
                item.ResponseType = dr["ResponseType"].ToString();
                item.MeetingDate = dr["MeetingDate"].ToNullableDateTime();
                item.PrimaryDelegateId = dr["PrimaryDelegateId"].ToNullableInt();
                // When no delegate was joined, both name columns are DBNull. DBNull.ToString()
                // returns an empty string, so ParseDisplayName receives empty names.
                item.PrimaryDelegateDisplayName = User.ParseDisplayName(dr["PrimaryDelegateFirstName"].ToString(), dr["PrimaryDelegateLastName"].ToString());
                item.SecondaryDelegateId = dr["SecondaryDelegateId"].ToNullableInt();
                item.SecondaryDelegateDisplayName = User.ParseDisplayName(dr["SecondaryDelegateFirstName"].ToString(), dr["SecondaryDelegateLastName"].ToString());

                list.Add(item);
            }

            return list;
        }
    }
}
