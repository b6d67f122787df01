/*
 * Builds and runs one SQL batch listing the primary and secondary evaluation responses an
 * administrator may handle in a year, then turns each into a DelegateQueueItem with names and
 * workflow permissions. The batch fills a table variable with matching responses, then returns
 * four result sets in a fixed order: responses with owner and delegate names, the current workflow
 * step, the previous step, and the users whose steps the administrator may act on. Execute loads
 * them into four DataTables in that order and matches rows by user id and response type to set the
 * move and recall flags. The show filter is applied afterwards in C#.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
	public class DelegateQueueItemsForFacultyAdminQuery : IMultipleItemQuery<DelegateQueueItem>
	{
		/// <summary>
		/// These filters are set by the constructor and read only in Execute; the initial values
		/// are always replaced by the constructor arguments.
		/// </summary>
		private User _user = null;
		private QueueShowFilter _showFilter = QueueShowFilter.ReadyForDelegate;
		private int? _yearFilter = null;
		private string _nameFilter = string.Empty;

		public DelegateQueueItemsForFacultyAdminQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
		{
			_user = user;
			_showFilter = showFilter;
			_yearFilter = yearFilter;
			_nameFilter = nameFilter;
		}

		/// <summary>
		/// Adds its parameters and text to the supplied command and reads every result before
		/// returning; the command's connection must already be open for ExecuteReader.
		/// </summary>
		public List<DelegateQueueItem> Execute(SqlCommand command)
		{
			//We don't consider the case where an administrator might have more than one
			//assignment that would qualify a response for their queue. We can't do distinct on
			//the entire response because we're using TEXT fields.
			StringBuilder sql = new StringBuilder();

			//We use this table to begin our query so that we can combine primary and secondary
			//results before querying anything that both result sets would require.
			sql.Append("DECLARE @responses TABLE ( ");
			sql.Append("    ResponseId INT, ");
			sql.Append("    ResponseType NVARCHAR(50), ");
			sql.Append("    ResponseStatus NVARCHAR(50), ");
			sql.Append("    CvFileName NVARCHAR(255), ");
			sql.Append("    CvStatus NVARCHAR(10), ");
			sql.Append("    WorkflowPosition INT, ");
			sql.Append("    UserId INT ");
			sql.Append(") ");

			//Find all primary referred responses for users in our administrators' assigned departments
			sql.Append("INSERT INTO ");
			sql.Append("	@responses ");
			sql.Append("SELECT DISTINCT ");
			sql.Append("	r.Id, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, r.WorkflowPosition, uPrimary.Id ");
			sql.Append("FROM ");
			sql.Append("    AdministratorAssignments aa ");
			sql.Append("    INNER JOIN Users uPrimary ON aa.DepartmentId = uPrimary.DepartmentId ");
			// Makes a null assignment division act as a wildcard. With aa.DivisionId NULL and user
			// division 7, both sides are 7 and the row matches. With aa.DivisionId 5 and user
			// division 7, 5 <> 7 and it does not. A null user division counts as 0.
			sql.Append("        AND ISNULL(aa.DivisionId, ISNULL(uPrimary.PrimaryDivisionId, 0)) = ISNULL(uPrimary.PrimaryDivisionId, 0) ");
			sql.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(uPrimary.PrimarySubdivisionId, 0)) = ISNULL(uPrimary.PrimarySubdivisionId, 0) ");
			sql.Append("    INNER JOIN Responses r ON uPrimary.Id = r.UserId ");
			sql.Append("	INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
			sql.Append("WHERE ");
			sql.Append("	aa.UserId = @userId ");
			sql.Append("    AND e.Year = @yearFilter ");
			sql.Append("    AND uPrimary.LastName LIKE @nameFilter ");
			sql.Append("    AND (uPrimary.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");

			//Find all secondary referred responses for users in our administrators' assigned departments
			sql.Append("INSERT INTO ");
			sql.Append("	@responses ");
			sql.Append("SELECT DISTINCT ");
			sql.Append("	r.Id, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, r.WorkflowPosition, uSecondary.Id ");
			sql.Append("FROM ");
			sql.Append("    AdministratorAssignments aa ");
			sql.Append("    INNER JOIN Users uSecondary ON aa.DepartmentId = uSecondary.DepartmentId ");
            sql.Append("        AND ISNULL(aa.DivisionId, ISNULL(uSecondary.SecondaryDivisionId, 0)) = ISNULL(uSecondary.SecondaryDivisionId, 0) ");
            sql.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(uSecondary.SecondarySubdivisionId, 0)) = ISNULL(uSecondary.SecondarySubdivisionId, 0) ");
			// The secondary pass is limited to 'Secondary' responses in the join and matches on
			// the user's secondary division and subdivision instead of the primary ones.
			sql.Append("    INNER JOIN Responses r ON uSecondary.Id = r.UserId AND r.ResponseType = 'Secondary' ");
			sql.Append("	INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
			sql.Append("WHERE ");
			// Skips responses the primary pass already inserted, so a response id is not added to
			// @responses by both passes.
			sql.Append("    NOT EXISTS (SELECT * FROM @responses WHERE ResponseId = r.Id) ");
			sql.Append("	AND aa.UserId = @userId ");
			sql.Append("    AND e.Year = @yearFilter ");
			sql.Append("    AND uSecondary.LastName LIKE @nameFilter ");
			sql.Append("    AND (uSecondary.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary') ");

			//Return the response table
			sql.Append("SELECT ");
			sql.Append("    u.Id AS UserId, u.FirstName, u.LastName, ");
			sql.Append("    r.ResponseId, r.ResponseType, r.ResponseStatus AS Status, r.CvFileName, r.CvStatus, ");
			sql.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
			sql.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
			sql.Append("FROM ");
			sql.Append("    @responses r ");
			sql.Append("	INNER JOIN Users u ON r.UserId = u.Id ");
			sql.Append("    LEFT OUTER JOIN Users upd ON u.PrimaryDelegateId = upd.Id ");
			sql.Append("    LEFT OUTER JOIN Users usd ON u.SecondaryDelegateId = usd.Id ");

			//Return the current step table
			sql.Append("SELECT ");
			sql.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
			sql.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
			sql.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType ");
			sql.Append("FROM ");
			sql.Append("    @responses r ");
			// The step is found through the response's user, type and WorkflowPosition together. A
			// response whose position has no WorkflowSteps row gets no row in this set.
			sql.Append("    INNER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
			sql.Append("    INNER JOIN Users uStep ON ws.StepUserId = uStep.Id ");

			//Return the previous step table
			sql.Append("SELECT ");
			sql.Append("    wsPrevious.WorkflowUserId, wsPrevious.WorkflowType, ");
			sql.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
			sql.Append("FROM ");
			sql.Append("    @responses r ");
			// Position - 1 picks the step just before the current one; a response with no step at
			// that position gets no row here.
			sql.Append("    INNER JOIN WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND r.WorkflowPosition - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");

			//Show the administrator's selectable steps
			sql.Append("SELECT DISTINCT ");
			sql.Append("    u.* ");
			sql.Append("FROM ");
			sql.Append("    AdministratorAssignments aa ");
			sql.Append("    INNER JOIN Users fau ON aa.UserId = fau.Id ");
			sql.Append("    INNER JOIN Users u ON aa.DepartmentId = u.DepartmentId ");
			sql.Append("        AND ( ");
			// Unlike the inserts above, this is an exact match: an assignment with a null division
			// matches only users whose division is also null, since both sides become 0.
			sql.Append("            (ISNULL(aa.DivisionId, 0) = ISNULL(u.PrimaryDivisionId, 0) ");
			sql.Append("            AND ISNULL(aa.SubdivisionId, 0) = ISNULL(u.PrimarySubdivisionId, 0)) ");
			sql.Append("            OR (ISNULL(aa.DivisionId, 0) = ISNULL(u.SecondaryDivisionId, 0) ");
			sql.Append("            AND ISNULL(aa.SubdivisionId, 0) = ISNULL(u.SecondarySubdivisionId, 0)) ");
			sql.Append("        ) ");
			sql.Append("WHERE ");
			sql.Append("    aa.UserId = @userId ");
			// A user qualifies as a department chair, division chief or subdivision chief, or as a
			// linked user when the administrator's own CanAssumeDelegateRole is set. DISTINCT
			// lists such a user once even if several assignments match.
			sql.Append("    AND (u.UserType = 'Department Chair' ");
			sql.Append("        OR u.UserType = 'Division Chief' ");
			sql.Append("        OR u.UserType = 'Subdivision Chief' ");
			sql.Append("        OR (fau.CanAssumeDelegateRole = 1 AND u.CanBeLinkedUser = 1))");

			command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
			command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = DBValue.FromNullableInt(_yearFilter);
			// The name filter is a LastName prefix, e.g. "Sm" becomes "Sm%" and matches "Smith".
			// An empty or null filter becomes "%".
			command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";

			command.CommandText = sql.ToString();
			DataTable responseTable = new DataTable();
			DataTable currentStepTable = new DataTable();
			DataTable previousStepTable = new DataTable();
			DataTable stepUserTable = new DataTable();
			// DataTable.Load reads one result set, moves the reader to the next, and closes it
			// after the last. So the four Load calls must follow the SELECT order above, and the
			// IsClosed checks leave later tables empty if fewer sets arrive.
			using (SqlDataReader reader = command.ExecuteReader())
			{
				if (!reader.IsClosed)
					responseTable.Load(reader);

				if (!reader.IsClosed)
					currentStepTable.Load(reader);

				if (!reader.IsClosed)
					previousStepTable.Load(reader);

				if (!reader.IsClosed)
					stepUserTable.Load(reader);

				reader.Close();
			}

			List<DelegateQueueItem> items = new List<DelegateQueueItem>();
			foreach (DataRow row in responseTable.Rows)
			{
				DelegateQueueItem item = new DelegateQueueItem();
				item.UserId = row["UserId"].ToNullableInt();
				item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(),
					row["LastName"].ToString());
				// The delegate joins are outer joins, so missing delegates give DBNull, which
				// ToString turns into empty strings before ParseDisplayName.
				item.PrimaryDelegateDisplayName = User.ParseDisplayName(row["PrimaryDelegateFirstName"].ToString(),
					row["PrimaryDelegateLastName"].ToString());
				item.SecondaryDelegateDisplayName = User.ParseDisplayName(row["SecondaryDelegateFirstName"].ToString(),
					row["SecondaryDelegateLastName"].ToString());
				item.ResponseId = row["ResponseId"].ToNullableInt();
				item.ResponseType = row["ResponseType"].ToString();
				item.Status = row["Status"].ToString();
				item.CvFileName = row["CvFileName"].ToString();
				item.CvStatus = row["CvStatus"].ToEnum(CvStatus.NotUploaded);

				// Both lookups match on user and response type only. If several step rows share
				// these, the first one wins.
				DataRow currentStep = currentStepTable.AsEnumerable().FirstOrDefault(x => x["WorkflowUserId"].ToNullableInt() == item.UserId && x["WorkflowType"].ToString() == item.ResponseType);
				DataRow previousStep = previousStepTable.AsEnumerable().FirstOrDefault(x => x["WorkflowUserId"].ToNullableInt() == item.UserId && x["WorkflowType"].ToString() == item.ResponseType);
				// Every listed item can be viewed. Without a current step both move flags are
				// false and Level stays unset.
				item.CanView = true;
				if (null == currentStep)
				{
					item.CanMoveToNext = false;
					item.CanMoveToPrevious = false;
				}
				else
				{
					string userType = currentStep["StepUserType"].ToString();
					string fullName = User.ParseDisplayName(currentStep["StepUserFirstName"].ToString(), currentStep["StepUserLastName"].ToString());
					item.Level = string.Format("{0} - {1}", userType, fullName);

					if (previousStep != null)
					{
                        // Recall is offered only when the previous step's user is one of the
                        // administrator's selectable users; otherwise CanRecall keeps its default.
                        DataRow previousUser = stepUserTable.AsEnumerable().FirstOrDefault(x => x["Id"].ToNullableInt() == previousStep["PreviousStepUserId"].ToNullableInt());
                        if (previousUser != null)
                        {
                            item.CanRecall = true;
                        }
					}
					// Forward and backward moves are granted together, and only when the current
					// step's user is selectable.
					DataRow stepUser = stepUserTable.AsEnumerable().FirstOrDefault(x => x["Id"].ToNullableInt() == currentStep["StepUserId"].ToNullableInt());
					if (stepUser != null)
					{
						item.CanMoveToNext = true;
						item.CanMoveToPrevious = true;
					}
				}

				//We have to do another filter here because the review process requires an additional level of
				//decision making based on responseType, admin designation, and review status because
				//the primary and secondary may be split on workflows, so we can't filter for can move
				//to next in our SQL statements effectively
				if (_showFilter == QueueShowFilter.All)
				{
					items.Add(item);
				}
				else
				{
					//Show items the administrator can move to next
					if (item.CanMoveToNext)
					{
						// Any filter other than All, including the default ReadyForDelegate, keeps
						// only items with CanMoveToNext.
						items.Add(item);
					}
				}
			}

			// Items follow responseTable's row order, and the SQL has no ORDER BY, so that order
			// is not fixed.
			return items;
		}
	}
}
