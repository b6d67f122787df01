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
	/// <summary>
	/// Gets a list of all the users (residents/faculty) whose profile is assigned to the given delegate. The list
	/// is then filtered by the respective values. This list is for delegates only.
	/// </summary>
	public class DelegateQueueItemsForDelegateQuery :
		IMultipleItemQuery<DelegateQueueItem>
	{
		// Default the '_showFilter' values to InMyQueue, that way if one isn't passed then it will
		// only show evaluations in the user's queue.
		private User _user = null;
		/// <summary>
		/// Every fragment below ends with a space because the fragments are joined with no
		/// separator. Dropping one would fuse tokens, for example "r" and "INNER".
		/// </summary>
		private QueueShowFilter _showFilter = QueueShowFilter.InMyQueue;
		private int? _yearFilter = null;
		private string _nameFilter = string.Empty;

		/// <summary>
		/// Constructor for the DelegateQueueItemsForDelegateQuery class.
		/// </summary>
		/// <param name="user">The user for which to display the queue.</param>
		/// <param name="yearFilter">The year on which to filter the queue list.</param>
		/// <param name="showFilter">Filter the list of results by filtering on the show.</param>
		/// <param name="nameFilter">Filters the list of results further by the name.</param>
		public DelegateQueueItemsForDelegateQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
		{
			_user = user;
			_showFilter = showFilter;
			_yearFilter = yearFilter;
			_nameFilter = nameFilter;
		}

		/// <summary>
		/// Query for all of the users in the delegates's purview who need to complete an evaluation.
		/// </summary>
		/// <param name="command">
		/// The SqlCommand object to use in running the query. The CommandText property, will be set
		/// by this class.
		/// </param>
		/// <returns></returns>
		public List<DelegateQueueItem> Execute(SqlCommand command)
		{
			// Decide which SQL filters to use when querying for the results.
			StringBuilder queryText = new StringBuilder();

			// Get the main information for the items in the queue.
			queryText.Append("SELECT DISTINCT ");
			queryText.Append("    u.FirstName AS FirstName, u.LastName AS LastName, ");
			queryText.Append("    r.UserId AS UserId, r.Id AS ResponseId, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, ");
			queryText.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
			queryText.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
			queryText.Append("FROM ");
			queryText.Append("    Responses r ");
			// The delegate's purview is every workflow in which they hold a step. A Primary step
			// covers all of that user's responses. A Secondary step covers only the Secondary
			// response, so a delegate who sits only on a user's Secondary workflow never sees that
			// user's Primary response. A delegate holding several steps in one workflow matches
			// several wsPurview rows, and the DISTINCT collapses them.
			queryText.Append("    INNER JOIN WorkflowSteps wsPurview ON wsPurview.StepUserId = @userId ");
			queryText.Append("        AND r.UserId = wsPurview.WorkflowUserId ");
			queryText.Append("        AND (wsPurview.WorkflowType = 'Primary' ");
			queryText.Append("            OR (wsPurview.WorkflowType = 'Secondary' AND r.ResponseType = 'Secondary')) ");
			queryText.Append("    INNER JOIN Users u ON wsPurview.WorkflowUserId = u.Id ");
			queryText.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
			// ws is the step the response currently sits at: same user, same type, and Position
			// equal to r.WorkflowPosition. The LEFT JOIN keeps responses with no such step, with
			// ws columns NULL.
			queryText.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
			queryText.Append("    LEFT OUTER JOIN Users upd ON u.PrimaryDelegateId = upd.Id ");
			queryText.Append("    LEFT OUTER JOIN Users usd ON u.SecondaryDelegateId = usd.Id ");
			queryText.Append("WHERE ");
			// Excludes the delegate's own responses from their queue.
			queryText.Append("    wsPurview.WorkflowUserId <> @userId ");
			// If @yearFilter is bound as NULL, this equality is never true and no rows come back.
			queryText.Append("    AND e.Year = @yearFilter ");
			queryText.Append("    AND u.LastName LIKE @nameFilter ");
			// A Primary response is listed only when EvaluationRequired is 'Yes', and a Secondary
			// one only when SecondaryEvaluationRequired is 'Yes'. Any other ResponseType never
			// matches.
			queryText.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
			queryText.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

			// Apply the 'In my queue' filter.
			if (_showFilter == QueueShowFilter.InMyQueue)
			{
				// This must be appended before the second SELECT begins, so it narrows only the
				// first result set. A response with no current step has a NULL ws.StepUserId, so
				// it drops out here.
				queryText.Append("    AND ws.StepUserId = @userId ");
			}

			// Get the detailed user information, such as what evaluations they have to do, as well as CV status.
			queryText.Append("SELECT DISTINCT ");
			// The second result set repeats the first query's FROM and WHERE so its step rows
			// describe the same responses. A filter changed in one query has to be changed in the
			// other. Here u.Id stands in for wsPurview.WorkflowUserId, which the join makes equal.
			queryText.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
			queryText.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
			queryText.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
			queryText.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
			queryText.Append("FROM ");
			queryText.Append("    Responses r ");
			queryText.Append("    INNER JOIN WorkflowSteps wsPurview ON wsPurview.StepUserId = @userId ");
			queryText.Append("        AND r.UserId = wsPurview.WorkflowUserId ");
			queryText.Append("        AND (wsPurview.WorkflowType = 'Primary' ");
			queryText.Append("            OR (wsPurview.WorkflowType = 'Secondary' AND r.ResponseType = 'Secondary')) ");
			queryText.Append("    INNER JOIN Users u ON wsPurview.WorkflowUserId = u.Id ");
			queryText.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
			queryText.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
			// This looks up the step just before the current one. For example, a response at
			// position 3 looks for the step at position 2. With no step at Position - 1,
			// PreviousStepUserId is NULL.
			queryText.Append("    LEFT OUTER JOIN WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
			queryText.Append("    LEFT OUTER JOIN Users uStep ON ws.StepUserId = uStep.Id ");
			queryText.Append("WHERE ");
			queryText.Append("    u.Id <> @userId ");
			queryText.Append("    AND e.Year = @yearFilter ");
			queryText.Append("    AND u.LastName LIKE @nameFilter ");
			queryText.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
			queryText.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

			// Setup the parameters.
			command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
			// PrimaryDivision must be set on the user, or this line throws before the query runs.
			command.Parameters.Add("@divisionId", SqlDbType.Int).Value = _user.PrimaryDivision.Id;
			command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = DBValue.FromNullableInt(_yearFilter);
			// This is a prefix match on last name, so "Sm" becomes "Sm%". A null or empty filter
			// becomes "%", which matches every non-null last name.
			command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";

			// Run the command and get the results.
			command.CommandText = queryText.ToString();
			DataTable dtQueries = new DataTable();
			DataTable dtStepUsers = new DataTable();
			using (SqlDataReader reader = command.ExecuteReader())
			{
				// The batch returns two result sets. DataTable.Load advances the reader to the
				// next result set and closes it after the last, hence the IsClosed checks. The
				// first table is always the queue rows and the second the step rows.
				if (!reader.IsClosed)
					dtQueries.Load(reader);

				if (!reader.IsClosed)
					dtStepUsers.Load(reader);

				reader.Close();
			}

			// Create the list of 'DelegateQueueItem' objects.
			List<DelegateQueueItem> items = new List<DelegateQueueItem>();

			// Add all of the items to the list.
			foreach (DataRow row in dtQueries.Rows)
			{
				DelegateQueueItem item = new DelegateQueueItem();
				item.UserId = row["UserId"].ToNullableInt();
				item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
				item.PrimaryDelegateDisplayName = User.ParseDisplayName(row["PrimaryDelegateFirstName"].ToString(), row["PrimaryDelegateLastName"].ToString());
				item.SecondaryDelegateDisplayName = User.ParseDisplayName(row["SecondaryDelegateFirstName"].ToString(), row["SecondaryDelegateLastName"].ToString());
				item.ResponseId = row["ResponseId"].ToNullableInt();
				item.ResponseType = row["ResponseType"].ToString();
				item.Status = row["Status"].ToString();
				item.CvFileName = row["CvFileName"].ToString();
				item.CvStatus = row["CvStatus"].ToEnum<CvStatus>(CvStatus.Missing);

				// First, find the user's information.
				DataRow userRow = dtStepUsers.AsEnumerable().FirstOrDefault(
					x => x["WorkflowUserId"].ToNullableInt() == item.UserId
					&& x["WorkflowType"].ToString() == item.ResponseType);

				// Setup permissions.
				item.CanView = true;

				// If nothing is returned, then this evaluation is completed so the only option is to view.
				if (userRow == null)
				{
					// Step rows whose ws is NULL carry a NULL WorkflowUserId and never match an
					// item. When several step rows match the same user and type, only the first is
					// used.
					item.CanMoveToNext = false;
					item.CanMoveToPrevious = false;
				}
				else
				{
					// Update the values we now know for certain.
					string type = userRow["StepUserType"].ToString();
					string displayName = User.ParseDisplayName(userRow["StepUserFirstName"].ToString(), userRow["StepUserLastName"].ToString());
					// Shown as "<StepUserType> - <display name>", for example "Division Chief - "
					// followed by the step user's name.
					item.Level = string.Format("{0} - {1}", type, displayName);

					// Only the previous step gets the recall permission.
					if (userRow["PreviousStepUserId"].ToNullableInt() == _user.Id)
						item.CanRecall = true;

					// Only the people who are the current step get the advance permission.
					if (userRow["StepUserId"].ToNullableInt() == _user.Id)
					{
						// The comparisons are on nullable ints, so a NULL StepUserId or
						// PreviousStepUserId never equals _user.Id. A NULL therefore grants
						// neither permission.
						item.CanMoveToNext = true;
						item.CanMoveToPrevious = true;
					}
				}

				// Add the item to the list.
				items.Add(item);
			}

			// Return the list of queue items.
			return items;
		}
	}
}
