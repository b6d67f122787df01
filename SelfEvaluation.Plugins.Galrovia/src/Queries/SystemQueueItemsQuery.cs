using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
	/// <summary>
	/// Retrieves the queue listing for the system level of modules (CCC office and Site Administrator).
	/// </summary>
	public class SystemQueueItemsQuery :
		IEntityListQuery<SystemQueueItem>
	{
		private User _user = null;
		private int? _yearFilter = null;
		private int? _departmentFilter = null;
		private int? _divisionFilter = null;
		private string _nameFilter = string.Empty;

		/// <summary>
		/// Constructor for the SystemQueueItemsQuery class.
		/// </summary>
		/// <param name="user">The user for which to display the queue.</param>
		/// <param name="yearFilter">The year on which to filter the queue list.</param>
		/// <param name="departmentFilter">The department on which to filter the queue list.</param>
		/// <param name="divisionFilter">The division on which to filter the queue list.</param>
		/// <param name="nameFilter">Filters the list of results further by the name.</param>
		public SystemQueueItemsQuery(User user, int? yearFilter, int? departmentFilter, int? divisionFilter, string nameFilter)
		{
			// The user must be non-null, because Execute reads its Id when setting the parameters.
			_user = user;
			_yearFilter = yearFilter;
			_departmentFilter = departmentFilter;
			_divisionFilter = divisionFilter;
			_nameFilter = nameFilter;
		}

		/// <summary>
		/// Query for all of the evaluations in the system, that means all of the Division approvers will see
		/// that division's users' evaluations to evaluate.
		/// </summary>
		/// <param name="command">
		/// The SqlCommand object to use in running the query. The CommandText property, will be set
		/// by this class.
		/// </param>
		/// <returns></returns>
		public List<SystemQueueItem> Execute(SqlCommand command)
		{
			// Decide which SQL filters to use when querying for the results.
			StringBuilder queryText = new StringBuilder();

			// Get the main information for the items in the queue.
			queryText.Append("SELECT ");
			// The first result set has one row per response that needs evaluation. It carries the
			// owner's name, the response and CV status, and the department and division names.
			queryText.Append("    u.Id AS UserId, u.FirstName, u.LastName, r.Id AS ResponseId, r.CvFileName, r.CvStatus, r.Status AS ResponseStatus, e.Id AS EvaluationId, e.Year AS EvaluationYear, ");
			queryText.Append("    dept.Name AS DepartmentName, divPrimary.Name AS PrimaryDivisionName, divSecondary.Name AS SecondaryDivisionName ");
			queryText.Append("FROM ");
			queryText.Append("    Responses r ");
			queryText.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
			queryText.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
			queryText.Append("    INNER JOIN Departments dept ON u.DepartmentId = dept.Id ");
			// LEFT joins keep users who have no primary or secondary division. Those names come
			// back as DBNull and are turned into empty strings below.
			queryText.Append("    LEFT OUTER JOIN Divisions divPrimary ON u.PrimaryDivisionId = divPrimary.Id ");
			queryText.Append("    LEFT OUTER JOIN Divisions divSecondary ON u.SecondaryDivisionId = divSecondary.Id ");
			queryText.Append("WHERE ");
			queryText.Append("    e.Year = @yearFilter ");
			// A null @departmentFilter compares DepartmentId with itself, so every department
			// passes.
			queryText.Append("    AND u.DepartmentId = ISNULL(@departmentFilter, u.DepartmentId) ");
			// Both sides map a missing division to 0. A null @divisionFilter therefore matches
			// every user, including those with no primary division (0 = 0). A set filter matches
			// only that PrimaryDivisionId.
			queryText.Append("    AND ISNULL(u.PrimaryDivisionId, 0) = ISNULL(@divisionFilter, ISNULL(u.PrimaryDivisionId, 0)) ");
			queryText.Append("    AND u.LastName LIKE @nameFilter ");
			// Only responses whose type the user is flagged as requiring are listed, for example
			// Primary when EvaluationRequired is 'Yes'.
			queryText.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
			queryText.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

			// Get the detailed user information, such as what evaluations they have to do, as well as CV status.
			queryText.Append("SELECT ");
			// The second result set is the user holding each response at its current workflow
			// position. Its WHERE must match the first set's, or items lose their Level.
			queryText.Append("    r.Id AS ResponseId, stepUser.Id AS StepUserId, stepUser.UserType AS StepUserType, ");
			queryText.Append("    stepUser.FirstName AS StepUserFirstName, stepUser.LastName AS StepUserLastName ");
			queryText.Append("FROM ");
			queryText.Append("    Responses r ");
			queryText.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
			queryText.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
			// Inner join: a response with no step at its WorkflowPosition gives no row here, and
			// its item keeps Level unset.
			queryText.Append("    INNER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
			queryText.Append("    INNER JOIN Users stepUser ON ws.StepUserId = stepUser.Id ");
			queryText.Append("WHERE ");
			queryText.Append("    e.Year = @yearFilter ");
			queryText.Append("    AND u.DepartmentId = ISNULL(@departmentFilter, u.DepartmentId) ");
			queryText.Append("    AND ISNULL(u.PrimaryDivisionId, 0) = ISNULL(@divisionFilter, ISNULL(u.PrimaryDivisionId, 0)) ");
			queryText.Append("    AND u.LastName LIKE @nameFilter ");
			queryText.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
			queryText.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");
			queryText.Append("ORDER BY ");
			queryText.Append("    ResponseId DESC ");

			// Set the command's query.
			command.CommandText = queryText.ToString();

			// Setup the parameters.
			command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
			command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = DBValue.FromNullableInt(_yearFilter);
			command.Parameters.Add("@departmentFilter", SqlDbType.Int).Value = DBValue.FromNullableInt(_departmentFilter);
			command.Parameters.Add("@divisionFilter", SqlDbType.Int).Value = DBValue.FromNullableInt(_divisionFilter);
			// This is a substring match on last name. A null or empty filter becomes "%%", which
			// matches every non-null last name. The 50-character size counts the two wildcards.
			command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = "%" + _nameFilter + "%";

			// Run the command and get the results.
			DataTable dtQueries = new DataTable();
			DataTable dtStepUsers = new DataTable();
			using (SqlDataReader reader = command.ExecuteReader())
			{
				// Both result sets come through one reader. DataTable.Load moves to the next
				// result set and closes the reader after the last one, hence the IsClosed checks.
				if (!reader.IsClosed)
					dtQueries.Load(reader);
				if (!reader.IsClosed)
					dtStepUsers.Load(reader);
				reader.Close();
			}

			// Create the list of 'SystemQueueItem' objects.
			List<SystemQueueItem> items = new List<SystemQueueItem>();

			// Add all of the items to the list.
			foreach (DataRow row in dtQueries.Rows)
			{
				SystemQueueItem item = new SystemQueueItem();
				item.DepartmentName = DBValue.ToNonNullString(row["DepartmentName"]);
				item.PrimaryDivisionName = DBValue.ToNonNullString(row["PrimaryDivisionName"]);
				item.SecondaryDivisionName = DBValue.ToNonNullString(row["SecondaryDivisionName"]);
				item.UserId = DBValue.ToNullableInt(row["UserId"]);
				// DBNull.ToString() is an empty string, so missing names do not throw.
				item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
				item.ResponseId = DBValue.ToNullableInt(row["ResponseId"]);
				item.Status = DBValue.ToNonNullString(row["ResponseStatus"]);
				item.CvFileName = DBValue.ToNonNullString(row["CvFileName"]);
				// A CvStatus value that cannot be converted falls back to CvStatus.Missing.
				item.CvStatus = row["CvStatus"].ToEnum<CvStatus>(CvStatus.Missing);

				// First, find the user's information.
				DataRow userRow = dtStepUsers.AsEnumerable().FirstOrDefault(x => DBValue.ToNullableInt(x["ResponseId"]) == item.ResponseId);

				// Setup permissions.
				item.CanView = true;

				// Update the values we now know for certain.
				if (userRow != null)
				{
					string type = userRow["StepUserType"].ToString();
					string displayName = User.ParseDisplayName(userRow["StepUserFirstName"].ToString(), userRow["StepUserLastName"].ToString());
					// For example "Division Chief - <display name>". Only the first step row found
					// for the response is used.
					item.Level = string.Format("{0} - {1}", type, displayName);
				}

				// Add the item to the list.
				items.Add(item);
			}

			// Return the list of queue items.
			return items;
		}
	}
}
