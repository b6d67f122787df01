/*
 * Builds and runs one SQL batch that finds responses of users in a department, optionally narrowed
 * by division, subdivision and primary-only, and further filtered by a chain of answer and
 * user-field conditions. The constructor only stores the filters; Execute binds parameters,
 * splices generated joins and conditions into a fixed template, runs it and folds the sorted rows
 * into items. The batch inserts distinct matches into a table variable, then joins evaluations to
 * add the year and sort. Consecutive rows with the same UserId collapse into one item taken from
 * the last row of that run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.ValueTypes;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Partners.Queries
{
	/// <summary>
	/// Finds response items that match the expression in the database. The results of this method are not paginated.
	/// </summary>
	public class CustomReportItemsQuery : IEntityListQuery<CustomReportItem>
	{
		private int _departmentId = 0;
		private int? _divisionId = null;
		private int? _subdivisionId = null;
		/// <summary>
		/// When true, only responses whose ResponseType is 'Primary' pass the filter.
		/// </summary>
		private bool _excludeSecondary = false;
		/// <summary>
		/// Must be non-null, since Execute reads its Count; each expression adds one join and one
		/// bracketed condition.
		/// </summary>
		private List<CustomReportQueryExpression> _expressions = null;

		public CustomReportItemsQuery(int departmentId, int? divisionId, int? subdivisionId, bool excludeSecondary, List<CustomReportQueryExpression> expressions)
		{
			_departmentId = departmentId;
			_divisionId = divisionId;
			_subdivisionId = subdivisionId;
			_excludeSecondary = excludeSecondary;
			_expressions = expressions;
		}

		/// <summary>
		/// Adds parameters to the given command and replaces its text, so the command should arrive
		/// without parameters of the same names.
		/// </summary>
		public List<CustomReportItem> Execute(SqlCommand command)
		{
			StringBuilder builder = new StringBuilder();

			// this is the only way to ensure that the returned count will be properly computed
			builder.Append("DECLARE @matches TABLE ( ");
			builder.Append("    EvaluationId INT, ");
			builder.Append("    ResponseId INT, ");
			builder.Append("    UserId INT, ");
			builder.Append("    FirstName NVARCHAR(50), ");
			builder.Append("    LastName NVARCHAR(50), ");
			builder.Append("    Email NVARCHAR(100) ");
			builder.Append(") ");
			builder.Append("INSERT INTO ");
			builder.Append("    @matches ");
			builder.Append("SELECT DISTINCT ");
			builder.Append("    r.EvaluationId, r.Id AS ResponseId, u.Id AS UserId, u.FirstName, u.LastName, u.Email ");
			builder.Append("FROM ");
			builder.Append("    [partners].Responses r ");
			builder.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
			// {0} receives the generated joins and {1} the generated conditions when the template
			// is formatted below.
			builder.Append("    {0} ");
			builder.Append("WHERE ");
			builder.Append("    u.DepartmentId = @departmentId ");
			builder.Append("    AND ( ");
			// Example: with @divisionId 5, a primary response passes only if the user's primary
			// division is 5; a user with no primary division counts as 0 and fails.
			builder.Append("        (ISNULL(u.PrimaryDivisionId, 0) = ISNULL(@divisionId, ISNULL(u.PrimaryDivisionId, 0)) ");
			builder.Append("            AND r.ResponseType = 'Primary') ");
			builder.Append("        OR (ISNULL(u.SecondaryDivisionId, 0) = ISNULL(@divisionId, ISNULL(u.SecondaryDivisionId, 0)) ");
			builder.Append("            AND r.ResponseType = 'Secondary') ");
			builder.Append("    ) ");
			builder.Append("    AND ( ");
			builder.Append("        (ISNULL(u.PrimarySubdivisionId, 0) = ISNULL(@subdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) ");
			builder.Append("            AND r.ResponseType = 'Primary') ");
			builder.Append("        OR (ISNULL(u.SecondarySubdivisionId, 0) = ISNULL(@subdivisionId, ISNULL(u.SecondarySubdivisionId, 0)) ");
			builder.Append("            AND r.ResponseType = 'Secondary') ");
			builder.Append("    ) ");
			builder.Append("    AND (@excludeSecondary = 0 OR (@excludeSecondary = 1 AND r.ResponseType = 'Primary')) ");
			builder.Append("    AND ({1}) ");
			// Sorting by last name, first name, then year puts each user's rows together, which
			// the grouping loop relies on.
			builder.Append("SELECT ");
			builder.Append("    m.ResponseId, m.UserId, m.FirstName, m.LastName, m.Email, e.Year ");
			builder.Append("FROM ");
			builder.Append("    @matches m ");
			builder.Append("    INNER JOIN [partners].Evaluations e ON m.EvaluationId = e.Id ");
			builder.Append("ORDER BY ");
			builder.Append("    m.LastName, m.FirstName, e.Year ");

			command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _departmentId;
			command.Parameters.Add("@divisionId", SqlDbType.Int).Value = _divisionId.ToDbInt();
			command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = _subdivisionId.ToDbInt();
			command.Parameters.Add("@excludeSecondary", SqlDbType.Bit).Value = _excludeSecondary;

			// Each join alias carries the expression index, such as a0 or u1, so several
			// expressions never clash.
			StringBuilder joins = new StringBuilder();

			StringBuilder wheres = new StringBuilder();

			// Each expression emits an optional "(", its bracketed condition, an optional ")",
			// then AND or OR unless it is the last one.
			for (int i = 0; i < _expressions.Count; i++)
			{
				CustomReportQueryExpression expression = _expressions[i];

				if (_expressions[i].OpenBracket)
				{
					wheres.Append("(");
				}

				// Only the scope "Answer" tests stored answers; every other scope is handled as a
				// user-field condition.
				if (_expressions[i].Scope == "Answer")
				{
					// A separate join per answer expression lets each expression match a different
					// ResponseValues row of the same response; the repeated rows this produces are
					// removed by DISTINCT.
					joins.Append(string.Format("\tINNER JOIN [partners].ResponseValues a{0} ON r.Id = a{0}.ResponseId \n", i));

					wheres.Append("(");

					// Field alternatives are ORed, so the expression holds if any listed field
					// matches; for i 2 and two fields, parameters are @fieldId2_0 and @fieldId2_1.
					for (int j = 0; j < _expressions[i].FieldIds.Count; j++)
					{
						// FormObjectId must be set for answer expressions, or reading Value throws
						// InvalidOperationException.
						int formObjectId = expression.FormObjectId.Value;
						int fieldId = expression.FieldIds[j];

						wheres.Append("(");
						wheres.Append(String.Format("a{0}.FormObjectId = @formObjectId{0}_{1}", i, j));
						command.Parameters.Add(String.Format("@formObjectId{0}_{1}", i, j), SqlDbType.Int).Value = formObjectId;
						wheres.Append(" AND ");
						wheres.Append(String.Format("a{0}.FieldId = @fieldId{0}_{1}", i, j));
						command.Parameters.Add(String.Format("@fieldId{0}_{1}", i, j), SqlDbType.Int).Value = fieldId;

						wheres.Append(" AND ");

						// The value kind is chosen as bool, then int, then string, and the first
						// one set wins; any operator other than "EqualTo" becomes a negation.
						if (expression.BoolValue.HasValue)
						{
							string operand = expression.ComparisonOperator == "EqualTo" ? "=" : "<>";
							wheres.Append(String.Format("a{1}.BoolValue {0} @boolValue{1}_{2}", operand, i, j));
							command.Parameters.Add(String.Format("@boolValue{0}_{1}", i, j), SqlDbType.Bit).Value = expression.BoolValue;
						}
						else if (expression.IntValue.HasValue)
						{
							string operand = expression.ComparisonOperator == "EqualTo" ? "=" : "<>";
							wheres.Append(String.Format("a{1}.IntValue {0} @intValue{1}_{2}", operand, i, j));
							command.Parameters.Add(String.Format("@intValue{0}_{1}", i, j), SqlDbType.Int).Value = expression.IntValue;
						}
						else if (expression.StringValue != null)
						{
							string operand = expression.ComparisonOperator == "EqualTo" ? "LIKE" : "NOT LIKE";
							wheres.Append(String.Format("a{1}.StringValue {0} @stringValue{1}_{2}", operand, i, j));
							// The text is wrapped in % for a substring match: "grant" becomes
							// "%grant%", and any % or _ inside it also acts as a wildcard.
							command.Parameters.Add(String.Format("@stringValue{0}_{1}", i, j), SqlDbType.VarChar).Value = String.Format("%{0}%", expression.StringValue);
						}

						// Closes this field's group and adds OR only between alternatives.
						if (j < _expressions[i].FieldIds.Count - 1)
							wheres.Append(") OR ");
						else
							wheres.Append(")");
					}

					wheres.Append(")");
				}
				else
				{
					// Joins the response owner's user row again under an alias of its own for this
					// expression.
					joins.Append(string.Format("\tINNER JOIN [partners].Users u{0} ON r.UserId = u{0}.Id \n", i));

					wheres.Append("(");

					// Here only "NotEqualTo" negates; any other operator compares with =.
					string operand = "=";
					if (_expressions[i].ComparisonOperator == "NotEqualTo")
					{
						operand = "<>";
					}

					// Division fields compare IntValue; the two title fields compare StringValue
					// by exact equality, not LIKE.
					if (_expressions[i].UserField == "PrimaryDivision")
					{
						wheres.Append(String.Format("u{1}.PrimaryDivisionId {0} @divisionId{1}", operand, i));
						// The index suffix, such as @divisionId0, keeps this apart from the
						// @divisionId of the main filter.
						command.Parameters.Add("@divisionId" + i.ToString(), SqlDbType.Int).Value = expression.IntValue;
					}
					else if (_expressions[i].UserField == "PrimarySubdivision")
					{
						wheres.Append(String.Format("u{1}.PrimarySubdivisionId {0} @subdivisionId{1}", operand, i));
						command.Parameters.Add("@subdivisionId" + i.ToString(), SqlDbType.Int).Value = expression.IntValue;
					}
					else if (_expressions[i].UserField == "SecondaryDivision")
					{
						wheres.Append(String.Format("u{1}.SecondaryDivisionId {0} @divisionId{1}", operand, i));
						command.Parameters.Add("@divisionId" + i.ToString(), SqlDbType.Int).Value = expression.IntValue;
					}
					else if (_expressions[i].UserField == "SecondarySubdivision")
					{
						wheres.Append(String.Format("u{1}.SecondarySubdivisionId {0} @subdivisionId{1}", operand, i));
						command.Parameters.Add("@subdivisionId" + i.ToString(), SqlDbType.Int).Value = expression.IntValue;
					}
					else if (_expressions[i].UserField == "ElrerexTitle")
					{
						wheres.Append(String.Format("u{1}.ElrerexTitle {0} @elrerexTitle{1}", operand, i));
						command.Parameters.Add("@elrerexTitle" + i.ToString(), SqlDbType.VarChar).Value = expression.StringValue;
					}
					else if (_expressions[i].UserField == "MedSchoolTitle")
					{
						wheres.Append(String.Format("u{1}.MedicalSchoolTitle {0} @medSchoolTitle{1}", operand, i));
						command.Parameters.Add("@medSchoolTitle" + i.ToString(), SqlDbType.VarChar).Value = expression.StringValue;
					}

					wheres.Append(")");
				}

				// Grouping comes only from these flags, so the caller must keep open and close
				// brackets balanced.
				if (_expressions[i].CloseBracket)
				{
					wheres.Append(")");
				}

				// Expression i's operator joins it to expression i + 1; anything other than "OR"
				// becomes AND, and the last one's is ignored.
				if (i < _expressions.Count - 1)
				{
					if (_expressions[i].BooleanOperator == "OR")
					{
						wheres.Append(" OR ");
					}
					else
					{
						wheres.Append(" AND ");
					}
				}
			}

			command.CommandText = string.Format(builder.ToString(), joins.ToString(), wheres.ToString());

			// All rows are loaded and the reader closed before the rows are walked.
			DataTable results = new DataTable();
			SqlDataReader reader = command.ExecuteReader();
			results.Load(reader);
			reader.Close();

			List<CustomReportItem> items = new List<CustomReportItem>();
			// Holds the latest row of the current UserId run.
			DataRow prevRow = null;

			foreach (DataRow row in results.Rows)
			{
				// Example: rows (user 4, 2019), (user 4, 2020), (user 8, 2020) emit user 4's 2020
				// row when row 3 arrives.
				if (prevRow != null && !prevRow["UserId"].Equals(row["UserId"]))
				{
					CustomReportItem item = new CustomReportItem();
					// ResponseId comes from r.Id, so it is never null here.
					item.ResponseId = DBValue.ToNullableInt(prevRow["ResponseId"]).Value;
					item.UserDisplayName = User.ParseDisplayName(prevRow["FirstName"].ToString(), prevRow["LastName"].ToString());
					item.UserEmail = prevRow["Email"].ToString();
					items.Add(item);

					prevRow = row;
				}
				else
				{
					prevRow = row;
				}
			}

			// Emits the final run; an empty result leaves prevRow null and returns an empty list.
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
	}
}
