/*
 * Builds and runs a SQL report query that finds responses by users of one department, narrowed by
 * optional division and subdivision and by a caller-supplied list of filter expressions, and
 * returns one item per user. The constructor stores the filters. Execute fills a SQL template's
 * join placeholder and where placeholder from the expressions, adding a named parameter for each
 * value, then runs the command. Matching rows go into a table variable and are joined to
 * evaluations for the year, then ordered by name and year, and consecutive rows of the same user
 * collapse into one report item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
    public class CustomReportItemsQuery : IEntityListQuery<CustomReportItem>
    {
        int _departmentId = 0;
        /// <summary>
        /// A null division or subdivision means no narrowing on that level, through the ISNULL
        /// conditions in the template.
        /// </summary>
        int? _divisionId = null;
        int? _subdivisionId = null;
        /// <summary>
        /// When true, only Primary responses are kept.
        /// </summary>
        bool _excludeSecondary = false;

        /// <summary>
        /// Expressions are combined in list order. The list must not be null, since Execute reads
        /// its Count.
        /// </summary>
        List<CustomReportQueryExpression> _expressions = null;

        public CustomReportItemsQuery(int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<CustomReportQueryExpression> expressions)
        {
            _departmentId = departmentId;
            _divisionId = divisionId;
            _subdivisionId = subdivisionId;
            _excludeSecondary = excludeSecondary;
            _expressions = expressions;
        }
        
        #region IEntityListQuery<CustomReportItem> Members

        public List<CustomReportItem> Execute(SqlCommand command)
        {
            StringBuilder sbQuery = new StringBuilder();

            // The table variable holds matches from the first statement so the second can add the
            // evaluation year and sort. DISTINCT there removes repeats caused by the
            // per-expression joins.
            sbQuery.Append("DECLARE @matches TABLE ( ");
            sbQuery.Append("    EvaluationId INT, ");
            sbQuery.Append("    ResponseId INT, ");
            sbQuery.Append("    UserId INT, ");
            sbQuery.Append("    FirstName NVARCHAR(50), ");
            sbQuery.Append("    LastName NVARCHAR(50), ");
            sbQuery.Append("    Email NVARCHAR(100) ");
            sbQuery.Append(") ");

            sbQuery.Append("INSERT INTO ");
            sbQuery.Append("    @matches ");
            sbQuery.Append("SELECT DISTINCT ");
            sbQuery.Append("    r.EvaluationId, r.Id AS ResponseId, u.Id AS UserId, u.FirstName, u.LastName, u.Email ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    Responses r ");
            sbQuery.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
            // {0} and {1} are string.Format placeholders for the joins and the where expression,
            // so any literal brace added to this template must be doubled.
            sbQuery.Append("    {0} ");
            sbQuery.Append("WHERE ");
            sbQuery.Append("    u.DepartmentId = @departmentId ");
            sbQuery.Append("    AND ( ");
            // With @divisionId null, the right side becomes ISNULL(column, 0) and the test always
            // passes. With @divisionId = 5, a user whose PrimaryDivisionId is NULL compares 0 = 5
            // and is dropped. The primary columns apply to Primary responses and the secondary
            // columns to Secondary ones.
            sbQuery.Append("        (ISNULL(u.PrimaryDivisionId, 0) = ISNULL(@divisionId, ISNULL(u.PrimaryDivisionId, 0)) ");
            sbQuery.Append("            AND r.ResponseType = 'Primary') ");
            sbQuery.Append("        OR (ISNULL(u.SecondaryDivisionId, 0) = ISNULL(@divisionId, ISNULL(u.SecondaryDivisionId, 0)) ");
            sbQuery.Append("            AND r.ResponseType = 'Secondary') ");
            sbQuery.Append("    ) ");
            sbQuery.Append("    AND ( ");
            // The same null-means-any rule applies to subdivision.
            sbQuery.Append("        (ISNULL(u.PrimarySubdivisionId, 0) = ISNULL(@subdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) ");
            sbQuery.Append("            AND r.ResponseType = 'Primary') ");
            sbQuery.Append("        OR (ISNULL(u.SecondarySubdivisionId, 0) = ISNULL(@subdivisionId, ISNULL(u.SecondarySubdivisionId, 0)) ");
            sbQuery.Append("            AND r.ResponseType = 'Secondary') ");
            sbQuery.Append("    ) ");
            // With @excludeSecondary = 1, Secondary responses are dropped even when they match the
            // division filters.
            sbQuery.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
            sbQuery.Append("    AND ({1}) ");

            sbQuery.Append("SELECT ");
            sbQuery.Append("    m.ResponseId, m.UserId, m.FirstName, m.LastName, m.Email, e.Year ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    @matches m ");
            sbQuery.Append("    INNER JOIN Evaluations e ON m.EvaluationId = e.Id ");
            sbQuery.Append("ORDER BY ");
            sbQuery.Append("    m.LastName, m.FirstName, e.Year ");


            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _departmentId;
            command.Parameters.Add("@divisionId", SqlDbType.Int).Value = _divisionId.ToDbInt();
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = _subdivisionId.ToDbInt();
            command.Parameters.Add("@excludeSecondary", SqlDbType.Bit).Value = _excludeSecondary;


            StringBuilder sbJoins = new StringBuilder();
            StringBuilder sbWhereExpression = new StringBuilder();


            // Each expression i gets its own aliases (a{i}, u{i}) and parameter names suffixed
            // with i, and with field index j for answers, so no two expressions collide.
            for (int i = 0; i < _expressions.Count; i++)
            {
                CustomReportQueryExpression exp = _expressions[i];

                // Handle brackets
                if (_expressions[i].OpenBracket)
                    sbWhereExpression.Append("(");


                
                // Each Answer expression joins its own ResponseValues alias, so different
                // expressions can test different answer rows of the same response. The INNER JOIN
                // drops responses without any answer rows.
                if (_expressions[i].Scope == "Answer")
                {
                    // Handle joins
                    sbJoins.Append(string.Format("\tINNER JOIN ResponseValues a{0} ON r.Id = a{0}.ResponseId \n", i));

                    // Handle where statement
                    sbWhereExpression.Append("(");
                    // Each field id yields one group testing form object, field and value, and the
                    // groups are joined by OR. For two field ids on expression 0 this gives
                    // ((a0.FormObjectId = @formObjectId0_0 AND a0.FieldId = @fieldId0_0 AND ...)
                    // OR (... @fieldId0_1 ...)).
                    for (int j = 0; j < _expressions[i].FieldIds.Count; j++ )
                    {
                        // FormObjectId must have a value for Answer expressions, because .Value
                        // throws otherwise.
                        int formObjectId = exp.FormObjectId.Value;
                        int fieldId = exp.FieldIds[j];

                        sbWhereExpression.Append("(");

                        sbWhereExpression.Append(string.Format("a{0}.FormObjectId = @formObjectId{0}_{1}", i, j));
                        command.Parameters.Add(string.Format("@formObjectId{0}_{1}", i, j), SqlDbType.Int).Value = formObjectId;

                        sbWhereExpression.Append(" AND ");

                        sbWhereExpression.Append(string.Format("a{0}.FieldId = @fieldId{0}_{1}", i, j));
                        command.Parameters.Add(string.Format("@fieldId{0}_{1}", i, j), SqlDbType.Int).Value = fieldId;

                        sbWhereExpression.Append(" AND ");

                        // Only the first non-null of BoolValue, IntValue and StringValue is
                        // tested. ComparisonOperator "EqualTo" picks equality, and any other value
                        // picks inequality.
                        if (exp.BoolValue != null)
                        {
                            string comparisonOperator = _expressions[i].ComparisonOperator == "EqualTo" ? "=" : "<>";

                            sbWhereExpression.Append(string.Format("a{1}.BoolValue {0} @boolValue{1}_{2}", comparisonOperator, i, j));
                            command.Parameters.Add(string.Format("@boolValue{0}_{1}", i, j), SqlDbType.Bit).Value = exp.BoolValue;
                        }
                        else if (exp.IntValue != null)
                        {
                            string comparisonOperator = _expressions[i].ComparisonOperator == "EqualTo" ? "=" : "<>";

                            sbWhereExpression.Append(string.Format("a{1}.IntValue {0} @intValue{1}_{2}", comparisonOperator, i, j));
                            command.Parameters.Add(string.Format("@intValue{0}_{1}", i, j), SqlDbType.Int).Value = exp.IntValue;
                        }
                        else if (exp.StringValue != null)
                        {
                            string comparisonOperator = _expressions[i].ComparisonOperator == "EqualTo" ? "LIKE" : "NOT LIKE";

                            sbWhereExpression.Append(string.Format("a{1}.StringValue {0} @stringValue{1}_{2}", comparisonOperator, i, j));
                            // The string is wrapped as a substring pattern, so "abc" becomes
                            // "%abc%" and matches any answer containing it, while NOT LIKE
                            // excludes such answers.
                            command.Parameters.Add(string.Format("@stringValue{0}_{1}", i, j), SqlDbType.VarChar).Value = string.Format("%{0}%", exp.StringValue);
                        }
                        
                        if (j < exp.FieldIds.Count - 1)
                            sbWhereExpression.Append(") OR ");
                        else
                            sbWhereExpression.Append(")");
                    }
                    sbWhereExpression.Append(")");
                }
                else if (_expressions[i].Scope == "ReviewField")
                {
                    sbWhereExpression.Append("(");

                    string comparisonOperator = "=";
                    // Here anything other than "NotEqualTo" compares with "=". The Answer branch
                    // works the other way, treating everything but "EqualTo" as inequality.
                    if (_expressions[i].ComparisonOperator == "NotEqualTo")
                        comparisonOperator = "<>";

                    // MeetingDate is the only review field handled, and its value is sent as a
                    // VarChar taken from StringValue.
                    if (_expressions[i].ReviewField == "MeetingDate")
                    {
                        sbWhereExpression.Append(string.Format("r.MeetingDate {0} @meetingDate{1}", comparisonOperator, i));
                        command.Parameters.Add("@meetingDate" + i.ToString(), SqlDbType.VarChar).Value = exp.StringValue;
                    }

                    sbWhereExpression.Append(")");
                }
                else
                {
                    // Handle joins
                    sbJoins.Append(string.Format("\tINNER JOIN Users u{0} ON r.UserId = u{0}.Id \n", i));

                    // Handle where statement
                    sbWhereExpression.Append("(");

                    string comparisonOperator = "=";
                    if (_expressions[i].ComparisonOperator == "NotEqualTo")
                        comparisonOperator = "<>";

                    // Division and subdivision fields take IntValue. The two title fields take
                    // StringValue and compare exactly, without wildcards.
                    if (_expressions[i].UserField == "PrimaryDivision")
                    {
                        sbWhereExpression.Append(string.Format("u{1}.PrimaryDivisionId {0} @divisionId{1}", comparisonOperator, i));
                        // "@divisionId" plus the index, for example "@divisionId0", stays distinct
                        // from the template's @divisionId.
                        command.Parameters.Add("@divisionId" + i.ToString(), SqlDbType.Int).Value = exp.IntValue;
                    }
                    else if (_expressions[i].UserField == "PrimarySubdivision")
                    {
                        sbWhereExpression.Append(string.Format("u{1}.PrimarySubdivisionId {0} @subdivisionId{1}", comparisonOperator, i));
                        command.Parameters.Add("@subdivisionId" + i.ToString(), SqlDbType.Int).Value = exp.IntValue;
                    }
                    else if (_expressions[i].UserField == "SecondaryDivision")
                    {
                        sbWhereExpression.Append(string.Format("u{1}.SecondaryDivisionId {0} @divisionId{1}", comparisonOperator, i));
                        command.Parameters.Add("@divisionId" + i.ToString(), SqlDbType.Int).Value = exp.IntValue;
                    }
                    else if (_expressions[i].UserField == "SecondarySubdivision")
                    {
                        sbWhereExpression.Append(string.Format("u{1}.SecondarySubdivisionId {0} @subdivisionId{1}", comparisonOperator, i));
                        command.Parameters.Add("@subdivisionId" + i.ToString(), SqlDbType.Int).Value = exp.IntValue;
                    }
                    else if (_expressions[i].UserField == "HospitalTitle")
                    {
                        sbWhereExpression.Append(string.Format("u{1}.HospitalTitle {0} @hospitalTitle{1}", comparisonOperator, i));
                        command.Parameters.Add("@hospitalTitle" + i.ToString(), SqlDbType.VarChar).Value = exp.StringValue;
                    }
                    else if (_expressions[i].UserField == "MedSchoolTitle")
                    {
                        sbWhereExpression.Append(string.Format("u{1}.MedicalSchoolTitle {0} @medSchoolTitle{1}", comparisonOperator, i));
                        command.Parameters.Add("@medSchoolTitle" + i.ToString(), SqlDbType.VarChar).Value = exp.StringValue;
                    }

                    sbWhereExpression.Append(")");
                }

                // Handle brackets
                if (_expressions[i].CloseBracket)
                    sbWhereExpression.Append(")");
                
                // Append booleanOperator
                if (i < _expressions.Count - 1)
                {
                    // The operator is written only between expressions, never after the last.
                    // Anything but "OR" becomes AND. No grouping is added beyond the flagged
                    // brackets, so SQL's AND-before-OR precedence applies.
                    if (_expressions[i].BooleanOperator == "OR")
                        sbWhereExpression.Append(" OR ");
                    else
                        sbWhereExpression.Append(" AND ");
                }
            }


            // An empty expression list would leave "AND ()" in the query, so a condition that is
            // always true is put in its place.
            if (sbWhereExpression.Length == 0)
                sbWhereExpression.Append("1 = 1");

            command.CommandText = string.Format(sbQuery.ToString(), sbJoins.ToString(), sbWhereExpression.ToString());

            DataTable dtData = new DataTable();
            // The reader is fully loaded into a DataTable and closed before items are built.
            SqlDataReader reader = command.ExecuteReader();
            dtData.Load(reader);
            reader.Close();

            List<CustomReportItem> items = new List<CustomReportItem>();
            
            DataRow prevRow = null;
            // Rows arrive sorted by last name, first name and year. A run of rows with the same
            // UserId becomes one item built from its last row, the one with the latest year. For
            // rows (user 4, 2020), (user 4, 2021), (user 8, 2021), the items use user 4's 2021
            // response and user 8's response.
            foreach (DataRow row in dtData.Rows)
            {
                // Same user
                if (prevRow == null || prevRow["UserId"].Equals(row["UserId"]))
                    prevRow = row;
                else
                {
                    CustomReportItem item = new CustomReportItem();
                    item.ResponseId = DBValue.ToNullableInt(prevRow["ResponseId"]).Value;
                    item.UserDisplayName = User.ParseDisplayName(prevRow["FirstName"].ToString(), prevRow["LastName"].ToString());
                    item.UserEmail = prevRow["Email"].ToString();

                    items.Add(item);

                    // Move on to the next user
                    prevRow = row;
                }
            }
            // The last user's run has no following row to trigger it, so it is emitted here. An
            // empty result leaves prevRow null and returns an empty list.
            if (prevRow != null)
            {
                CustomReportItem item = new CustomReportItem();
                item.ResponseId = DBValue.ToNullableInt(prevRow["ResponseId"]).Value;
                item.UserDisplayName = User.ParseDisplayName(prevRow["FirstName"].ToString(), prevRow["LastName"].ToString());
                item.UserEmail = prevRow["Email"].ToString();

                items.Add(item);
            }

            return items;
        }
        #endregion
    }
}
