/*
 * Builds and runs one SQL batch that returns every answer recorded on a given set of form objects,
 * along with counts of qualifying responses per department, division and subdivision. It then
 * merges these into report items. The batch produces four result sets, which are loaded into
 * DataTables in the same order as the SELECT statements that produce them. Each answer row is then
 * matched to the count for its department. It is also matched to the counts for the division and
 * subdivision chosen by whether the response is primary or secondary. Filter values are captured
 * once by the constructor and read on every Execute call.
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

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class QuantifiableQuestionsReportItemsQuery :
        IEntityListQuery<QuantifiableQuestionsReportItem>
    {
        private int _departmentId = 0;
        private int? _divisionId = null;
        private int? _subdivisionId = null;
        private bool _excludeSecondary = false;
        /// <summary>
        /// Must be non-null and hold at least one id before Execute runs, because the ids are
        /// written straight into two IN lists. A null list throws on ConvertAll, and an empty one
        /// produces "IN ()", which SQL Server rejects.
        /// </summary>
        private List<int> _formObjectIds = null;

        /// <summary>
        /// The Query to obtain quantifiable questions answers.
        /// </summary>
        /// <param name="departmentId">If supplied restricts results to users in a department.</param>
        /// <param name="divisionId">If supplied restricts results to users in a division.</param>
        /// <param name="subdivisionId">If supplied restricts results to users in a subdivision.</param>
        /// <param name="excludeSecondary">A value indicating whether or not to filter out reponses as secondary.</param>
        /// <param name="formObjectIds">If supplied restricts results to fields on specific form objects.</param>
        public QuantifiableQuestionsReportItemsQuery(int departmentId, int? divisionId = null, int? subdivisionId = null, bool excludeSecondary = false, List<int> formObjectIds = null)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _excludeSecondary = excludeSecondary;
            _formObjectIds = formObjectIds;
        }

        #region IEntityListQuery<QuantifiableQuestionsReportItem> Members

        /// <summary>
        /// Runs on the caller's SqlCommand, which must already have an open connection for
        /// ExecuteReader. The method adds parameters to it and replaces its CommandText, so one
        /// command object serves one call.
        /// </summary>
        public List<QuantifiableQuestionsReportItem> Execute(SqlCommand command)
        {
            StringBuilder strSql = new StringBuilder();
          

            strSql.Append("SELECT ");
            strSql.Append("    r.Id AS ResponseId, u.Id, u.FirstName, u.LastName, u.Login, u.Email, u.DepartmentId, ");
            strSql.Append("    u.PrimaryDivisionId, u.PrimarySubdivisionId, ");
            strSql.Append("    u.SecondaryDivisionId, u.SecondarySubdivisionId, ");
            strSql.Append("    r.ResponseType, rv.FormObjectId, rv.FieldId, ");
            strSql.Append("    rv.BoolValue, rv.StringValue ");
            strSql.Append("FROM ");
            strSql.Append("    [partners].ResponseValues rv ");
            strSql.Append("    INNER JOIN [partners].Responses r ON rv.ResponseId = r.Id ");
            strSql.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            strSql.Append("WHERE ");
            // The ids are plain ints rendered with ToString, so a list of 12 and 15 becomes "IN
            // (12,15)".
            strSql.Append(string.Format("    rv.FormObjectId IN ({0}) ",
                string.Join(",", _formObjectIds.ConvertAll(x => x.ToString()).ToArray())));
            // A response qualifies once it is completed or has moved past workflow position 1,
            // even if it is not yet completed.
            strSql.Append("    AND (r.Status = 'Completed' OR r.WorkflowPosition > 1) ");
            // With the bit at 0 every response type passes, and with 1 only 'Primary' responses
            // remain. The same clause is repeated in each count query so the counts are filtered
            // the same way as the answers.
            strSql.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            strSql.Append("ORDER BY ");
            strSql.Append("    rv.FormObjectId, rv.FieldId ");


            //This retrieves the total response counts for the filters...
            //  - dept
            //  - divison
            //  - subdivision

            //Lookup the evaluation Id based on the form object id(s)
            strSql.Append("DECLARE @evaluationId INT ");
            // An assignment SELECT returns no result set, so the reader still sees exactly four
            // result sets. The counts below are scoped to this evaluation, not to the chosen form
            // objects.
            strSql.Append("SELECT DISTINCT ");
            strSql.Append("    @evaluationId = fo.EvaluationId ");
            strSql.Append("FROM ");
            strSql.Append("    [partners].formObjects fo ");
            strSql.Append("WHERE ");
            strSql.Append(string.Format("    fo.Id IN ({0}) ",
                string.Join(",", _formObjectIds.ConvertAll(x => x.ToString()).ToArray())));


            //This  tells you how many completed responses there are per DEPT...
            strSql.Append("SELECT ");
            // Counts qualifying responses per department across the whole evaluation, including
            // responses with no answers on the chosen form objects.
            strSql.Append("    dept.Id AS DepartmentId, COUNT(dept.Id) AS ResponseCount ");
            strSql.Append("FROM ");
            strSql.Append("    [partners].Responses r ");
            strSql.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            strSql.Append("    INNER JOIN [partners].Departments dept ON u.DepartmentId = dept.Id ");
            strSql.Append("WHERE ");
            strSql.Append("    r.EvaluationId = @evaluationId ");
            strSql.Append("    AND (r.Status = 'Completed' OR r.WorkflowPosition > 1) ");
            strSql.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            strSql.Append("GROUP BY ");
            strSql.Append("    dept.Id ");

            //This  tells you how many completed responses there are per DIVISION...
            strSql.Append("SELECT ");
            strSql.Append("    div.Id AS DivisionId, COUNT(div.Id) AS ResponseCount ");
            strSql.Append("FROM ");
            strSql.Append("    [partners].Responses r ");
            strSql.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            // A Primary response joins to the user's primary division and a Secondary one to the
            // secondary division. For example, a user with primary division 3, secondary division
            // 5 and one response of each type adds one to division 3 and one to division 5.
            strSql.Append("    INNER JOIN [partners].Divisions div ON (u.PrimaryDivisionId = div.Id AND r.responseType = 'Primary' ) ");
            strSql.Append("        OR (u.SecondaryDivisionId = div.Id AND r.responseType = 'Secondary' ) ");
            strSql.Append("WHERE ");
            strSql.Append("    r.EvaluationId = @evaluationId ");
            strSql.Append("    AND (r.Status = 'Completed' OR r.WorkflowPosition > 1) ");
            strSql.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            strSql.Append("GROUP BY ");
            strSql.Append("    div.Id ");
            

            //This  tells you how many completed responses there are per SUBDIVISION...
            strSql.Append("SELECT ");
            strSql.Append("    subdiv.Id AS SubdivisionId, COUNT(subdiv.Id) AS ResponseCount ");
            strSql.Append("FROM ");
            strSql.Append("    [partners].Responses r ");
            strSql.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            // Uses the same primary or secondary rule as the division counts, so each response is
            // counted under the subdivision matching its type.
            strSql.Append("    INNER JOIN [partners].Subdivisions subdiv ON (u.PrimarySubdivisionId = subdiv.Id AND r.responseType = 'Primary' ) ");
            strSql.Append("        OR (u.SecondarySubdivisionId = subdiv.Id AND r.responseType = 'Secondary' ) ");
            strSql.Append("WHERE ");
            strSql.Append("    r.EvaluationId = @evaluationId ");
            strSql.Append("    AND (r.Status = 'Completed' OR r.WorkflowPosition > 1) ");
            strSql.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            strSql.Append("GROUP BY ");
            strSql.Append("    subdiv.Id ");

            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = SelfEvaluation.Helpers.DBValue.FromNullableInt(_departmentId);
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = SelfEvaluation.Helpers.DBValue.FromNullableInt(_divisionId);
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = SelfEvaluation.Helpers.DBValue.FromNullableInt(_subdivisionId);
            // Sent as a bit so the comparisons against 0 and 1 in every part of the batch evaluate
            // as intended.
            command.Parameters.Add("@excludeSecondary", SqlDbType.Bit).Value = _excludeSecondary;
            command.CommandText = strSql.ToString();

            DataTable responses = new DataTable();
            DataTable departmentResponseCounts = new DataTable();
            DataTable divisionResponseCounts = new DataTable();
            DataTable subdivisionResponseCounts = new DataTable();

            //Load the table objects from the command results
            using (SqlDataReader dr = command.ExecuteReader())
            {
                // DataTable.Load moves the reader on to the next result set when it finishes.
                // These four calls must therefore stay in the same order as the result-producing
                // SELECTs in the batch.
                responses.Load(dr);
                departmentResponseCounts.Load(dr);
                divisionResponseCounts.Load(dr);
                subdivisionResponseCounts.Load(dr);
                dr.Close();
            }

            //Convert the data table into our entity.
            List<QuantifiableQuestionsReportItem> items = new List<QuantifiableQuestionsReportItem>();
            // One item per answer row. Totals are read from the small count tables loaded above
            // rather than recounted per row.
            foreach (DataRow row in responses.Rows)
            {
                QuantifiableQuestionsReportItem item = new QuantifiableQuestionsReportItem();

                item.FormObjectId = row["FormObjectId"].ToNullableInt();
                item.ResponseId = row["ResponseId"].ToNullableInt();
                item.UserId = row["Id"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
                item.UserLogin = row["Login"].ToString();
                item.UserEmail = row["Email"].ToString();
                item.FieldId = row["FieldId"].ToNullableInt();
                item.AnswerBool = row["BoolValue"].ToBool();
                item.AnswerString = row["StringValue"].ToString();

                //  Count subdivision total
                item.SubdivisionId = row["ResponseType"].ToString() == "Primary" ? row["PrimarySubdivisionId"].ToNullableInt() : row["SecondarySubdivisionId"].ToNullableInt();
                // The subdivision was taken from the primary columns only when ResponseType is
                // exactly "Primary"; any other value uses the secondary columns. This mirrors the
                // join rule used to build the counts.
                if (item.SubdivisionId.HasValue)
                {
                    // DataTable.Select filters by an expression string such as "SubdivisionId =
                    // 7". Only the first match is used, and a subdivision with no qualifying
                    // responses yields 0.
                    DataRow[] subdivInRows = subdivisionResponseCounts.Select("SubdivisionId = " + item.SubdivisionId.ToString());
                    if (subdivInRows.Length > 0)
                        item.SubdivisionResponseCount = subdivInRows[0]["ResponseCount"].ToNullableInt();
                    else
                        item.SubdivisionResponseCount = 0;
                }
                else
                {
                    // A user with no subdivision for this response type gets a count of 0 rather
                    // than null.
                    item.SubdivisionResponseCount = 0;
                }

                //  Count division total
                item.DivisionId = row["ResponseType"].ToString() == "Primary" ? row["PrimaryDivisionId"].ToNullableInt() : row["SecondaryDivisionId"].ToNullableInt();
                // Division lookup follows the same primary or secondary choice and the same
                // fallback to 0 as the subdivision lookup above.
                if (item.DivisionId.HasValue)
                {
                    DataRow[] divInRows = divisionResponseCounts.Select("DivisionId = " + item.DivisionId.ToString());
                    if (divInRows.Length > 0)
                        item.DivisionResponseCount = divInRows[0]["ResponseCount"].ToNullableInt();
                    else
                        item.DivisionResponseCount = 0;
                }
                else
                {
                    item.DivisionResponseCount = 0;
                }

                // Count department total
                item.DepartmentId = row["DepartmentId"].ToNullableInt();
                // The department comes straight from the user row, because department membership
                // does not depend on the response type.
                if (item.DepartmentId.HasValue)
                {
                    DataRow[] deptInRows = departmentResponseCounts.Select("DepartmentId = " + item.DepartmentId.ToString());
                    if (deptInRows.Length > 0)
                        item.DepartmentResponseCount = deptInRows[0]["ResponseCount"].ToNullableInt();
                    else
                        item.DepartmentResponseCount = 0;
                }

                items.Add(item);
            }

            // Items keep the SQL ordering: grouped by form object, then by field.
            return items;
        }

        #endregion
    }
}
