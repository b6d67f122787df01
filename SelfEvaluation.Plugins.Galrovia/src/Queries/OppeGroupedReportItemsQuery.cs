/*
 * Builds an OPPE report grouped by department, division and subdivision for one evaluation year.
 * Execute sends one batch of four SELECTs: departments, divisions, subdivisions, and then
 * responses joined to their owners, delegates and current workflow step. It loads each result set
 * into its own DataTable in that order. It then walks the three organisation tables as a tree and
 * filters the response table in memory at each division and subdivision, using six filters per
 * node: a yes and a no for each of three OPPE answer columns. BuildWorkflowProgressReportItem
 * turns every matching row into one item labelled with the node and the answer, so one response
 * can yield several items per node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
    /// <summary>
    /// Execute expects a command whose connection is open and which holds none of the five
    /// parameter names yet, because Execute sets the command text and adds those parameters itself.
    /// </summary>
    public class OppeGroupedReportItemsQuery : IEntityListQuery<OppeGroupedReportItem>
    {
        /// <summary>
        /// A null organisation id means no filter at that level, but _year is always sent, so every
        /// run is limited to exactly one evaluation year.
        /// </summary>
        private int? _departmentId = null;
        private int? _divisionId = null;
        private int? _subdivisionId = null;
        private bool _excludeSecondary = false;
        private int _year = 0;

        /// <summary>
        /// Values are only stored here; nothing is checked or queried until Execute runs.
        /// </summary>
        public OppeGroupedReportItemsQuery(int? departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, int year)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _excludeSecondary = excludeSecondary;
            _year = year;
        }

        /// <summary>
        /// Items come back grouped by department, then by division, and each division's six groups
        /// come before those of its subdivisions. If no department matches, the result is an empty
        /// list.
        /// </summary>
        public List<OppeGroupedReportItem> Execute(SqlCommand command)
        {
            /**************
             * SQL Query  *
             **************/
            // build sql query (match on ResponseType if dealing with either primary or both)
            StringBuilder sbQuery = new StringBuilder();
            // First result set: departments, cut down to one department when @departmentId is set.
            sbQuery.Append("SELECT DISTINCT ");
            sbQuery.Append("    dept.Id, dept.Name ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    Departments dept ");
            // dep filter
            sbQuery.Append("WHERE ");
            // When the parameter is null, ISNULL(@departmentId, Id) compares Id with itself, so
            // every department is kept. A value of 5 keeps only department 5. The division and
            // subdivision filters below work the same way.
            sbQuery.Append("    Id = ISNULL(@departmentId, Id) ");


            // Divisions are filtered only by @divisionId, not by department. Divisions of other
            // departments still come back, but the walk below never reaches them because it picks
            // divisions by DepartmentId.
            sbQuery.Append("SELECT DISTINCT ");
            sbQuery.Append("    div.Id, div.Name, div.DepartmentId ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    Divisions div ");
            // div filter
            sbQuery.Append("WHERE ");
            sbQuery.Append("    Id = ISNULL(@divisionId, Id) ");

            // DivisionId is returned so each subdivision can be attached to its division in
            // memory. @subdivisionId narrows only this table.
            sbQuery.Append("SELECT DISTINCT ");
            sbQuery.Append("    subdiv.Id, subdiv.Name, subdiv.DivisionId ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    Subdivisions subdiv ");
            // subdiv filter
            sbQuery.Append("WHERE ");
            sbQuery.Append("    Id = ISNULL(@subdivisionId, Id) ");

            // Fourth result set: one row per response joined to its evaluation and owner. It has
            // no organisation filter, so all narrowing by division and subdivision happens in the
            // DataTable.Select calls below.
            sbQuery.Append("SELECT ");
            sbQuery.Append("    r.Status, r.ResponseType, r.MeetingDate, r.OppeClinicalCredentials, r.OppeQualityAssessed, r.OppeIssuesDiscussed, u.Id AS UserId, u.FirstName, u.LastName, u.UserType, ");
            sbQuery.Append("    u.DepartmentId, u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
            sbQuery.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            sbQuery.Append("    pd.Id AS PrimaryDelegateId, ");
            sbQuery.Append("    pd.FirstName AS PrimaryDelegateFirstName, ");
            sbQuery.Append("    pd.LastName AS PrimaryDelegateLastName, ");
            sbQuery.Append("    sd.Id AS SecondaryDelegateId, ");
            sbQuery.Append("    sd.FirstName AS SecondaryDelegateFirstName, ");
            sbQuery.Append("    sd.LastName AS SecondaryDelegateLastName, ");
            sbQuery.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            sbQuery.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType ");

            sbQuery.Append("FROM ");
            sbQuery.Append("    Responses r ");
            sbQuery.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            sbQuery.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
            // The delegate joins are LEFT JOINs, so owners without delegates still appear, with
            // null delegate columns.
            sbQuery.Append("    LEFT OUTER JOIN Users pd ON u.PrimaryDelegateId = pd.Id ");
            sbQuery.Append("    LEFT OUTER JOIN Users sd ON u.SecondaryDelegateId = sd.Id ");
            // The step is matched on owner, the response's current position and its type. A
            // response with no such step is kept, and its step columns are null.
            sbQuery.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId ");
            sbQuery.Append("        AND r.WorkflowPosition = ws.Position ");
            sbQuery.Append("        AND r.ResponseType = ws.WorkflowType ");
            sbQuery.Append("    LEFT OUTER JOIN Users uStep ON ws.StepUserId = uStep.Id ");

            sbQuery.Append("WHERE ");
            sbQuery.Append("    e.Year = @year ");
            // With @excludeSecondary = 0 the first test is true and every response type passes.
            // With 1, only rows whose ResponseType is 'Primary' remain.
            sbQuery.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");

            sbQuery.Append("ORDER BY ");
            sbQuery.Append("    u.DepartmentId, u.PrimaryDivisionId, u.UserType");

            /******************
             * SQL Parameters *
             ******************/
            command.CommandText = sbQuery.ToString();
            // The three organisation ids feed the ISNULL tests above, so an unset id has to reach
            // SQL as NULL for that level to stay unfiltered.
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentId);
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_divisionId);
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_subdivisionId);
            command.Parameters.Add("@excludeSecondary", SqlDbType.Bit).Value = _excludeSecondary;
            // _year is never null, so the cast only fits the helper's parameter type and a
            // concrete year is always sent.
            command.Parameters.Add("@year", SqlDbType.Int).Value = DBValue.FromNullableInt((int?)_year);

            /**************************
             * Execute sql statements *
             **************************/
            SqlDataReader reader = command.ExecuteReader();

            // load all result sets into data tables
            DataTable dtDepartments = new DataTable();
            // DataTable.Load reads the current result set and moves the reader to the next one,
            // closing it after the last. The four Loads must therefore stay in the same order as
            // the four SELECTs. If fewer result sets arrive, the IsClosed checks leave the later
            // tables empty.
            if (!reader.IsClosed)
                dtDepartments.Load(reader);

            // load data
            DataTable dtDivisions = new DataTable();
            if (!reader.IsClosed)
                dtDivisions.Load(reader);

            DataTable dtSubdivisions = new DataTable();
            if (!reader.IsClosed)
                dtSubdivisions.Load(reader);

            DataTable dtResultSet = new DataTable();
            if (!reader.IsClosed)
                dtResultSet.Load(reader);

            // The reader is not in a using block, so it is closed here explicitly, also in case
            // the last Load did not close it.
            reader.Close();

            /***************************
             * Parse into object model *
             ***************************/
            // convert results to an OppeGroupedReportItem
            List<OppeGroupedReportItem> oppeGroupedReportItems = new List<OppeGroupedReportItem>();

            // The walk runs department, then division, then subdivision. Response rows are looked
            // up afresh at each level instead of being removed once used.
            foreach (DataRow rowDepartment in dtDepartments.Rows)
            {
                int departmentId = Convert.ToInt32(rowDepartment["Id"]);

                // The id is formatted straight into the filter expression text; department 12, for
                // example, gives "DepartmentId = 12".
                DataRow[] divisions = dtDivisions.Select(string.Format("DepartmentId = {0}", departmentId));

                foreach (DataRow rowDivision in divisions)
                {
                    int divisionId = Convert.ToInt32(rowDivision["Id"]);

                    // A Primary response counts for the division when its owner's primary division
                    // matches and no primary subdivision is set; a Secondary response is tested
                    // the same way on the secondary columns. For example, an owner with
                    // PrimaryDivisionId 3 and PrimarySubdivisionId 7 is skipped for division 3 and
                    // reported only under subdivision 7.
                    DataRow[] divisionRows = dtResultSet.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND OppeClinicalCredentials = 1", divisionId));
                    oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRows, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), null, null, "Clinical Credentials Yes"));

                    // Each answer column is split by 1 and 0, and the three columns are tested
                    // independently. The same response can therefore appear under Clinical
                    // Credentials, Quality Assessed and Issues Discussed at once.
                    DataRow[] divisionRowsNotAssessed = dtResultSet.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND OppeClinicalCredentials = 0", divisionId));
                    oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsNotAssessed, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), null, null, "Clinical Credentials No"));

                    // Quality Assessed pair: rows with OppeQualityAssessed 1 become "Quality
                    // Assessed Yes" items, and rows with 0 become "Quality Assessed No" items.
                    DataRow[] divisionRowsDelegateApproval = dtResultSet.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND OppeQualityAssessed = 1", divisionId));
                    oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsDelegateApproval, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), null, null, "Quality Assessed Yes"));

                    DataRow[] divisionRowsFaApproval = dtResultSet.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND OppeQualityAssessed = 0", divisionId));
                    oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsFaApproval, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), null, null, "Quality Assessed No"));

                    // Issues Discussed pair, built the same way on OppeIssuesDiscussed.
                    DataRow[] divisionRowsChairApproval = dtResultSet.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND OppeIssuesDiscussed = 1", divisionId));
                    oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsChairApproval, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), null, null, "Issues Discussed Yes"));

                    DataRow[] divisionRowsCompleted = dtResultSet.Select(string.Format("((PrimaryDivisionId = {0} AND PrimarySubdivisionId IS NULL AND ResponseType = 'Primary') OR (SecondaryDivisionId = {0} AND SecondarySubdivisionId IS NULL AND ResponseType = 'Secondary')) AND OppeIssuesDiscussed = 0", divisionId));
                    oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsCompleted, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), null, null, "Issues Discussed No"));

                    // move into subdivisions
                    DataRow[] subdivisions = dtSubdivisions.Select(string.Format("DivisionId = {0}", divisionId));

                    // The subdivision level reuses the arrays declared above. Its items carry the
                    // enclosing division's id and name as well as the subdivision's own.
                    foreach (DataRow rowSubdivision in subdivisions)
                    {
                        int subdivisionId = Convert.ToInt32(rowSubdivision["Id"]);

                        // A Primary response is matched on PrimarySubdivisionId and a Secondary
                        // one on SecondarySubdivisionId. The division columns are not checked, so
                        // the subdivision id alone decides the match.
                        divisionRows = dtResultSet.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND OppeClinicalCredentials = 1", subdivisionId));
                        oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRows, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), subdivisionId, rowSubdivision["Name"].ToString(), "Clinical Credentials Yes"));

                        divisionRowsNotAssessed = dtResultSet.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND OppeClinicalCredentials = 0", subdivisionId));
                        oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsNotAssessed, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), subdivisionId, rowSubdivision["Name"].ToString(), "Clinical Credentials No"));

                        divisionRowsDelegateApproval = dtResultSet.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND OppeQualityAssessed = 1", subdivisionId));
                        oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsDelegateApproval, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), subdivisionId, rowSubdivision["Name"].ToString(), "Quality Assessed Yes"));

                        divisionRowsFaApproval = dtResultSet.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND OppeQualityAssessed = 0", subdivisionId));
                        oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsFaApproval, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), subdivisionId, rowSubdivision["Name"].ToString(), "Quality Assessed No"));

                        divisionRowsChairApproval = dtResultSet.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND OppeIssuesDiscussed = 1", subdivisionId));
                        oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsChairApproval, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), subdivisionId, rowSubdivision["Name"].ToString(), "Issues Discussed Yes"));

                        divisionRowsCompleted = dtResultSet.Select(string.Format("((PrimarySubdivisionId = {0} AND ResponseType = 'Primary') OR (SecondarySubdivisionId = {0} AND ResponseType = 'Secondary')) AND OppeIssuesDiscussed = 0", subdivisionId));
                        oppeGroupedReportItems.AddRange(BuildWorkflowProgressReportItem(divisionRowsCompleted, departmentId, rowDepartment["Name"].ToString(), divisionId, rowDivision["Name"].ToString(), subdivisionId, rowSubdivision["Name"].ToString(), "Issues Discussed No"));
                    }
                }
            }

            // Holds every group for every visited node, or nothing if no department, division or
            // response matched.
            return oppeGroupedReportItems;
        }

        /// <summary>
        /// Turns each row into one report item. The organisation fields and the answer label are
        /// the same for every item in a call, and the rest comes from the row. Division-level calls
        /// pass null subdivision id and name, and an empty array gives an empty list.
        /// </summary>
        private List<OppeGroupedReportItem> BuildWorkflowProgressReportItem(DataRow[] rows, int? departmentId, string departmentName, int? divisionId, string divisionName, int? subdivisionId, string subdivisionName, string selectedAnswer)
        {
            List<OppeGroupedReportItem> wpris = new List<OppeGroupedReportItem>();

            foreach (DataRow row in rows)
            {
                // create a new report item for each row
                OppeGroupedReportItem wpri = new OppeGroupedReportItem();
                wpri.DepartmentId = departmentId;
                wpri.DepartmentName = departmentName;
                wpri.DivisionId = divisionId;
                wpri.DivisionName = divisionName;
                wpri.SubdivisionId = subdivisionId;
                wpri.SubdivisionName = subdivisionName;
                wpri.SelectedAnswer = selectedAnswer;

                // owner of response info
                wpri.UserId = row["UserId"].ToNullableInt();
                // FirstName and LastName are read with ToString, so a null name column arrives
                // here as an empty string.
                wpri.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
                wpri.UserType = row["UserType"].ToString();
                wpri.ResponseType = row["ResponseType"].ToString();
                wpri.MeetingDate = row["MeetingDate"].ToNullableDateTime();
                

                // Delegate columns are null when the owner has no delegate. DBNull.ToString()
                // returns an empty string, so ParseDisplayName then receives two empty strings.
                wpri.PrimaryDelegateId = row["PrimaryDelegateId"].ToNullableInt();
                wpri.PrimaryDelegateDisplayName = User.ParseDisplayName(row["PrimaryDelegateFirstName"].ToString(), row["PrimaryDelegateLastName"].ToString());

                wpri.SecondaryDelegateId = row["SecondaryDelegateId"].ToNullableInt();
                wpri.SecondaryDelegateDisplayName = User.ParseDisplayName(row["SecondaryDelegateFirstName"].ToString(), row["SecondaryDelegateLastName"].ToString());

                wpris.Add(wpri);
            }

            // Items keep the order in which Select returned the rows.
            return wpris;
        }
    }
}
