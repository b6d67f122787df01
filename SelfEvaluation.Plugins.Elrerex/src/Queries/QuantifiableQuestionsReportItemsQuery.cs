/*
 * Runs one SQL batch that returns four result sets: answer values for the chosen form objects,
 * then per-department, per-division and per-subdivision counts of responses for the evaluation
 * those form objects belong to. Execute loads each result set into its own DataTable in batch
 * order, then builds one report item per answer row. Each item takes the division and subdivision
 * matching its response type and looks up the count for that unit. The completion test and the
 * excludeSecondary test are repeated in every counting SELECT, so the counts and the answers cover
 * the same set of responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Elrerex.Queries
{
    public class QuantifiableQuestionsReportItemsQuery : IEntityListQuery<QuantifiableQuestionsReportItem>
    {
        int _departmentId = 0;
        int? _divisionId = null;
        int? _subdivisionId = null;
        bool _excludeSecondary = false;
        /// <summary>
        /// Must be non-null and hold at least one id, since the ids are joined into two IN lists
        /// and an empty list would give "IN ()", which SQL Server rejects.
        /// </summary>
        List<int> _formObjectIds = null;

        public QuantifiableQuestionsReportItemsQuery(int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<int> formObjectIds)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _excludeSecondary = excludeSecondary;
            _formObjectIds = formObjectIds;
        }

        public List<QuantifiableQuestionsReportItem> Execute(SqlCommand command)
        {
            #region build query

            var query = new StringBuilder();
            query.Append("SELECT ");
            query.Append("    u.Id, u.FirstName, u.LastName, u.DepartmentId, ");
            query.Append("    u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
            query.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            query.Append("    r.ResponseType, rv.FormObjectId, rv.FieldId, ");
            query.Append("    rv.BoolValue, rv.StringValue ");
            query.Append("FROM ");
            query.Append("    ResponseValues rv ");
            query.Append("    INNER JOIN Responses r ON rv.ResponseId = r.Id ");
            query.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
            query.Append("WHERE ");
            // The ids are integers, so they go straight into the text; a list of 5 and 7 gives
            // "rv.FormObjectId IN (5,7)".
            query.Append(String.Format("    rv.FormObjectId IN ({0}) ", String.Join(",", _formObjectIds.ConvertAll<string>(x => x.ToString()).ToArray())));
            // A response counts when it is Completed or has moved past workflow position 1.
            query.Append("    AND (r.Status = 'Completed' OR r.WorkflowPosition > 1) ");
            // With the bit set to 1 only Primary responses pass; with 0 both types pass.
            query.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            query.Append("ORDER BY ");
            query.Append("    rv.FormObjectId, rv.FieldId ");

            // The form objects are expected to share one evaluation; this assignment SELECT
            // returns no result set, so the reader still sees exactly four.
            query.Append("DECLARE @evaluationId INT ");
            query.Append("SELECT DISTINCT ");
            query.Append("    @evaluationId = fo.EvaluationId ");
            query.Append("FROM ");
            query.Append("    formObjects fo ");
            query.Append("WHERE ");
            query.Append(String.Format("    fo.Id IN ({0}) ", String.Join(",", _formObjectIds.ConvertAll<string>(x => x.ToString()).ToArray())));

            query.Append("SELECT ");
            // Counts every qualifying response of the evaluation in each department, not only
            // those that answered these form objects.
            query.Append("    dept.Id AS DepartmentId, COUNT(dept.Id) AS ResponseCount ");
            query.Append("FROM ");
            query.Append("    Responses r ");
            query.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
            query.Append("    INNER JOIN Departments dept ON u.DepartmentId = dept.Id ");
            query.Append("WHERE ");
            query.Append("    r.EvaluationId = @evaluationId ");
            query.Append("    AND (r.Status = 'Completed' OR r.WorkflowPosition > 1) ");
            query.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            query.Append("GROUP BY ");
            query.Append("    dept.Id ");

            query.Append("SELECT ");
            query.Append("    div.Id AS DivisionId, COUNT(div.Id) AS ResponseCount ");
            query.Append("FROM ");
            query.Append("    Responses r ");
            query.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
            // A Primary response counts toward the user's primary division and a Secondary one
            // toward the secondary division, so a user with both can add to two divisions.
            query.Append("    INNER JOIN Divisions div ON (u.PrimaryDivisionId = div.Id AND r.responseType = 'Primary' ) ");
            query.Append("        OR (u.SecondaryDivisionId = div.Id AND r.responseType = 'Secondary' ) ");
            query.Append("WHERE ");
            query.Append("    r.EvaluationId = @evaluationId ");
            query.Append("    AND (r.Status = 'Completed' OR r.WorkflowPosition > 1) ");
            query.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            query.Append("GROUP BY ");
            query.Append("    div.Id ");

            query.Append("SELECT ");
            query.Append("    subdiv.Id AS SubdivisionId, COUNT(subdiv.Id) AS ResponseCount ");
            query.Append("FROM ");
            query.Append("    Responses r ");
            query.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
            query.Append("    INNER JOIN Subdivisions subdiv ON (u.PrimarySubdivisionId = subdiv.Id AND r.responseType = 'Primary' ) ");
            query.Append("        OR (u.SecondarySubdivisionId = subdiv.Id AND r.responseType = 'Secondary' ) ");
            query.Append("WHERE ");
            query.Append("    r.EvaluationId = @evaluationId ");
            query.Append("    AND (r.Status = 'Completed' OR r.WorkflowPosition > 1) ");
            query.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            query.Append("GROUP BY ");
            query.Append("    subdiv.Id ");

            #endregion

            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentId);
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_divisionId);
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = DBValue.FromNullableInt(_subdivisionId);
            // This bit parameter drives the Primary-only filter in all four result-producing
            // SELECTs.
            command.Parameters.Add("@excludeSecondary", SqlDbType.Bit).Value = _excludeSecondary;
            command.CommandText = query.ToString();

            var dataTable = new DataTable();
            var departmentResponseCountsTable = new DataTable();
            var divisionResponseCountsTable = new DataTable();
            var subdivisionResponseCountsTable = new DataTable();

            // DataTable.Load moves the reader on to the next result set once it has read one, so
            // these four Load calls must stay in the same order as the SELECTs in the batch.
            using (var reader = command.ExecuteReader())
            {
                dataTable.Load(reader);
                departmentResponseCountsTable.Load(reader);
                divisionResponseCountsTable.Load(reader);
                subdivisionResponseCountsTable.Load(reader);
                reader.Close();
            }

            var reportItems = new List<QuantifiableQuestionsReportItem>();
            QuantifiableQuestionsReportItem item;

            foreach (DataRow row in dataTable.Rows)
            {
                item = new QuantifiableQuestionsReportItem();

                item.FormObjectId = row["FormObjectId"].ToNullableInt();
                item.FieldId = row["FieldId"].ToNullableInt();
                item.AnswerBool = row["BoolValue"].ToBool();
                item.AnswerString = row["StringValue"].ToString();

                // Any response type other than "Primary" takes the secondary columns; a Secondary
                // response by a user in subdivision 3 only as a second placement gets 3 here.
                item.SubdivisionId = row["ResponseType"].ToString() == "Primary" ? row["PrimarySubdivisionId"].ToNullableInt() : row["SecondarySubdivisionId"].ToNullableInt();
                if (item.SubdivisionId.HasValue)
                {
                    // Builds a filter such as "SubdivisionId = 12" and takes the count from the
                    // first matching row; a unit with no counted responses gets 0.
                    var rows = subdivisionResponseCountsTable.Select("SubdivisionId = " + item.SubdivisionId.ToString());
                    if (rows.Length > 0)
                        item.SubdivisionResponseCount = rows[0]["ResponseCount"].ToNullableInt();
                    else
                        item.SubdivisionResponseCount = 0;
                }
                else
                {
                    // Users with no subdivision for this response type get a count of 0 rather
                    // than null.
                    item.SubdivisionResponseCount = 0;
                }

                item.DivisionId = row["ResponseType"].ToString() == "Primary" ? row["PrimaryDivisionId"].ToNullableInt() : row["SecondaryDivisionId"].ToNullableInt();
                if (item.DivisionId.HasValue)
                {
                    var rows = divisionResponseCountsTable.Select("DivisionId = " + item.DivisionId.ToString());
                    if (rows.Length > 0)
                        item.DivisionResponseCount = rows[0]["ResponseCount"].ToNullableInt();
                    else
                        item.DivisionResponseCount = 0;
                }
                else
                {
                    item.DivisionResponseCount = 0;
                }

                // The department does not depend on response type, and when it is null
                // DepartmentResponseCount keeps the item's default instead of being set to 0.
                item.DepartmentId = row["DepartmentId"].ToNullableInt();
                if (item.DepartmentId.HasValue)
                {
                    var rows = departmentResponseCountsTable.Select("DepartmentId = " + item.DepartmentId.ToString());
                    if (rows.Length > 0)
                        item.DepartmentResponseCount = rows[0]["ResponseCount"].ToNullableInt();
                    else
                        item.DepartmentResponseCount = 0;
                }

                reportItems.Add(item);
            }

            return reportItems;
        }
    }
}
