/*
 * Produces one report row per response to a department's evaluation for a year, with the
 * respondent's name and five hour figures. A first SQL statement finds the form object and field
 * ids for five fixed ObjectKeys and stores them in variables. A second statement uses those
 * variables to pivot each response's ResponseValues into five columns. Execute loads that single
 * result set and copies the columns into TeachingHoursReportItem objects as strings. A private
 * helper maps supplied rows into grouped report items stamped with department, division and
 * subdivision values.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
	public class TeachingHoursReportItemsQuery : IEntityListQuery<TeachingHoursReportItem>
	{
		private int? _departmentId = null;
		private int _year = 0;

		public TeachingHoursReportItemsQuery(int? departmentId, int year)
		{
			_departmentId = departmentId;
			_year = year;
		}

		/// <summary>
		/// Sets the text and two parameters on the supplied command, whose connection must be open,
		/// and reads one result set.
		/// </summary>
		public List<TeachingHoursReportItem> Execute(SqlCommand command)
		{
			StringBuilder sql = new StringBuilder();

			//Lookup the form object and field IDs as variables
			sql.Append("DECLARE @fo1 int; ");
			sql.Append("DECLARE @ff1 int; ");
			sql.Append("DECLARE @fo2 int; ");
			sql.Append("DECLARE @ff2 int; ");
			sql.Append("DECLARE @fo3 int; ");
			sql.Append("DECLARE @ff3 int; ");
			sql.Append("DECLARE @fo4 int; ");
			sql.Append("DECLARE @ff4 int; ");
			sql.Append("DECLARE @fo5 int; ");
			sql.Append("DECLARE @ff5 int; ");
			sql.Append("SELECT ");
			// If the WHERE below matches no row, the variables stay NULL. The ResponseValues joins
			// in the next query then match nothing, and every hour column comes back NULL. If an
			// object has several fields, the joins yield several rows and each variable ends up
			// holding a value from one of them.
			sql.Append("    @fo1 = fo1.Id, @ff1 = ff1.FieldId, ");
			sql.Append("    @fo2 = fo2.Id, @ff2 = ff2.FieldId, ");
			sql.Append("    @fo3 = fo3.Id, @ff3 = ff3.FieldId, ");
			sql.Append("    @fo4 = fo4.Id, @ff4 = ff4.FieldId, ");
			sql.Append("    @fo5 = fo5.Id, @ff5 = ff5.FieldId ");
			sql.Append("FROM ");
			sql.Append("    Evaluations e ");
			sql.Append("    LEFT JOIN FormObjects fo1 ON fo1.EvaluationId = e.Id ");
			sql.Append("    LEFT JOIN FormFields ff1 ON ff1.ObjectId = fo1.Id ");
			sql.Append("    LEFT JOIN FormObjects fo2 ON fo2.EvaluationId = e.Id ");
			sql.Append("    LEFT JOIN FormFields ff2 ON ff2.ObjectId = fo2.Id ");
			sql.Append("    LEFT JOIN FormObjects fo3 ON fo3.EvaluationId = e.Id ");
			sql.Append("    LEFT JOIN FormFields ff3 ON ff3.ObjectId = fo3.Id ");
			sql.Append("    LEFT JOIN FormObjects fo4 ON fo4.EvaluationId = e.Id ");
			sql.Append("    LEFT JOIN FormFields ff4 ON ff4.ObjectId = fo4.Id ");
			sql.Append("    LEFT JOIN FormObjects fo5 ON fo5.EvaluationId = e.Id ");
			sql.Append("    LEFT JOIN FormFields ff5 ON ff5.ObjectId = fo5.Id ");
			sql.Append("WHERE ");
			sql.Append("    e.DepartmentId = @departmentId ");
			sql.Append("    AND e.[Year] = @year ");
			// Tying each alias to one ObjectKey in the WHERE discards rows where that LEFT JOIN
			// found nothing. So an evaluation missing any of the five objects produces no
			// assignment.
			sql.Append("    AND fo1.ObjectKey = '3-patient-care' ");
			sql.Append("    AND fo2.ObjectKey = '3-teaching' ");
			sql.Append("    AND fo3.ObjectKey = '3-research' ");
			sql.Append("    AND fo4.ObjectKey = '3-adminwork' ");
			sql.Append("    AND fo5.ObjectKey = '3-other'; ");

			//Query the response and response values in a big table
			sql.Append("SELECT ");
			sql.Append("    r.Id AS ResponseId, ");
			sql.Append("    rv1.StringValue AS PatientCareHours, ");
			sql.Append("    rv2.StringValue AS TeachingHours, ");
			sql.Append("    rv3.StringValue AS ResearchHours, ");
			sql.Append("    rv4.StringValue AS AdminWorkHours, ");
			sql.Append("    rv5.StringValue AS OtherHours, ");
			sql.Append("    u.Id AS UserId, u.FirstName, u.LastName ");
			sql.Append("FROM ");
			sql.Append("    Evaluations e ");
			// The LEFT JOINs keep a response even when it stored nothing for a category. For
			// example, a response with only teaching hours yields NULL for the other four.
			sql.Append("    JOIN Responses r ON r.EvaluationId = e.Id ");
			sql.Append("    LEFT JOIN ResponseValues rv1 ON rv1.ResponseId = r.Id AND rv1.FormObjectId = @fo1 AND rv1.FieldId = @ff1 ");
			sql.Append("    LEFT JOIN ResponseValues rv2 ON rv2.ResponseId = r.Id AND rv2.FormObjectId = @fo2 AND rv2.FieldId = @ff2 ");
			sql.Append("    LEFT JOIN ResponseValues rv3 ON rv3.ResponseId = r.Id AND rv3.FormObjectId = @fo3 AND rv3.FieldId = @ff3 ");
			sql.Append("    LEFT JOIN ResponseValues rv4 ON rv4.ResponseId = r.Id AND rv4.FormObjectId = @fo4 AND rv4.FieldId = @ff4 ");
			sql.Append("    LEFT JOIN ResponseValues rv5 ON rv5.ResponseId = r.Id AND rv5.FormObjectId = @fo5 AND rv5.FieldId = @ff5 ");
			sql.Append("    JOIN Users u ON u.Id = r.UserId ");
			sql.Append("WHERE ");
			sql.Append("    e.DepartmentId = @departmentId ");
			sql.Append("    AND e.[Year] = @year; ");

			command.CommandText = sql.ToString();
			command.Parameters.Add("@departmentId", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentId);
			command.Parameters.Add("@year", SqlDbType.Int).Value = DBValue.FromNullableInt(_year);
			// A SELECT that only assigns variables returns no result set, so the reader's first
			// set is the pivot query. Load closes the reader once that set is read.
			SqlDataReader reader = command.ExecuteReader();
			
			DataTable table = new DataTable();
			if (!reader.IsClosed)
			{
				table.Load(reader);
			}
			reader.Close();

			List<TeachingHoursReportItem> items = new List<TeachingHoursReportItem>();
			foreach (DataRow row in table.Rows)
			{
				TeachingHoursReportItem item = new TeachingHoursReportItem();
				item.UserId = row["UserId"].ToNullableInt();
				item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
				// Hours are copied as raw strings with no parsing. NULL columns become empty
				// strings and non-numeric entries pass through unchanged.
				item.PatientCareHours = row["PatientCareHours"].ToString();
				item.TeachingHours = row["TeachingHours"].ToString();
				item.ResearchHours = row["ResearchHours"].ToString();
				item.AdminWorkHours = row["AdminWorkHours"].ToString();
				item.OtherHours = row["OtherHours"].ToString();
				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// Makes one OppeGroupedReportItem per row, copies the grouping arguments onto every item,
		/// and reads the user, response, meeting date and delegate columns from the row. The rows
		/// must carry all those columns, and an empty array gives an empty list.
		/// </summary>
		private List<OppeGroupedReportItem> BuildWorkflowProgressReportItem(DataRow[] rows, int? departmentId, string departmentName, int? divisionId, string divisionName,
			int? subdivisionId, string subdivisionName, string selectedAnswer)
		{
			List<OppeGroupedReportItem> items = new List<OppeGroupedReportItem>();

			foreach (DataRow row in rows)
			{
				OppeGroupedReportItem item = new OppeGroupedReportItem();
				item.DepartmentId = departmentId;
				item.DepartmentName = departmentName;
				item.DivisionId = divisionId;
				item.DivisionName = divisionName;
				item.SubdivisionId = subdivisionId;
				item.SubdivisionName = subdivisionName;
				item.SelectedAnswer = selectedAnswer;
				item.UserId = row["UserId"].ToNullableInt();
				item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
				item.UserType = row["UserType"].ToString();
				item.ResponseType = row["ResponseType"].ToString();
				item.MeetingDate = row["MeetingDate"].ToNullableDateTime();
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
