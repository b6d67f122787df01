/*
 * Builds the department chair's delegate queue in one SQL batch with two result sets. The first
 * lists the responses that still need evaluation for users in the chair's department, for the
 * chosen year and last-name prefix. The second describes the workflow step each of those responses
 * currently sits at. Both sets are read from one reader into DataTables, and each response row
 * becomes a DelegateQueueItem. Its Level text and its recall and move permissions come from the
 * step row with the same owner and workflow type. The viewing user is always left out of their own
 * queue.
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
    /// <summary>
    /// Holds the viewing user and three filters fixed at construction; Execute reads them but never
    /// changes them.
    /// </summary>
    public class DelegateQueueItemsForDepartmentChairQuery :
		IMultipleItemQuery<DelegateQueueItem>
	{
		private User _user = null;
		private QueueShowFilter _showFilter = QueueShowFilter.MyQueue;
		private int? _yearFilter = null;
		/// <summary>
		/// Treated as a last-name prefix: Execute appends a wildcard to it.
		/// </summary>
		private string _nameFilter = string.Empty;

		public DelegateQueueItemsForDepartmentChairQuery(User user,
			QueueShowFilter showFilter, int? yearFilter, string nameFilter)
		{
			_user = user;
			_showFilter = showFilter;
			_yearFilter = yearFilter;
			_nameFilter = nameFilter;
		}

		public List<DelegateQueueItem> Execute(SqlCommand command)
		{
			// Department chair queue includes all users with responses which
			// require evaluation in your department
			StringBuilder sql = new StringBuilder();
			// First result set: one row per qualifying response, with the owner's name and the
			// names of the owner's primary and secondary delegates; DISTINCT collapses duplicate
			// rows produced by the joins.
			sql.Append("SELECT DISTINCT ");
			sql.Append("    u.FirstName AS FirstName, u.LastName AS LastName, ");
			sql.Append("    r.UserId AS UserId, r.Id AS ResponseId, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, ");
			sql.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
			sql.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
			sql.Append("FROM ");
			sql.Append("    Responses r ");
			sql.Append("    INNER JOIN Users u ON r.UserId = u.Id AND u.DepartmentId = @departmentId ");
			sql.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
			// Joins only the step at the response's current position in the workflow of the same
			// type, so ws is the step the response is waiting on; a response outside workflow
			// keeps NULL step columns.
			sql.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
			sql.Append("    LEFT OUTER JOIN Users upd ON u.PrimaryDelegateId = upd.Id ");
			sql.Append("    LEFT OUTER JOIN Users usd ON u.SecondaryDelegateId = usd.Id ");
			sql.Append("WHERE ");
			sql.Append("    u.Id <> @userId ");
			sql.Append("    AND e.Year = @yearFilter ");
			sql.Append("    AND u.LastName LIKE @nameFilter ");
			// A response counts only when its owner is flagged for that kind of evaluation: a
			// 'Primary' response needs EvaluationRequired = 'Yes', a 'Secondary' one needs
			// SecondaryEvaluationRequired = 'Yes'.
			sql.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
			sql.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

			if (_showFilter == QueueShowFilter.MyQueue)
			{
				// My Queue keeps only responses whose current step is assigned to the viewer; any
				// other filter value shows the whole department. The step query below is not
				// narrowed this way, and its extra rows simply never match an item.
				sql.Append("    AND ws.StepUserId = @userId ");
			}

			// Retrieve all of the step information for these responses
			// If the user's department chair is not the Step User (where WorkflowStep.StepUserId == User.Id), then this user cannot be
			// recalled or moved forward or backward
			sql.Append("SELECT DISTINCT ");
			// Second result set, keyed by owner and workflow type, which is how its rows are
			// paired with responses later.
			sql.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
			sql.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
			sql.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
			sql.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
			sql.Append("FROM ");
			sql.Append("    Responses r ");
			sql.Append("    INNER JOIN Users u ON r.UserId = u.Id AND u.DepartmentId = @departmentId ");
			sql.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
			sql.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
			// wsPrevious is the step one position earlier in the same workflow; when there is no
			// earlier step, PreviousStepUserId is NULL.
			sql.Append("    LEFT OUTER JOIN WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
			sql.Append("    LEFT OUTER JOIN Users uStep ON ws.StepUserId = uStep.Id ");
			sql.Append("WHERE ");
			sql.Append("    u.Id <> @userId ");
			sql.Append("    AND e.Year = @yearFilter ");
			sql.Append("    AND u.LastName LIKE @nameFilter ");
			sql.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
			sql.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

			// Both statements in the batch share these parameters.
			command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
			command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _user.Department.Id;
			command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = DBValue.FromNullableInt(_yearFilter);
			// Appends % for a prefix match, so "Sm" becomes "Sm%" and an empty filter becomes "%",
			// which matches every last name.
			command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";
			command.CommandText = sql.ToString();
			DataTable dtUserResponses = new DataTable();
			DataTable dtSteps = new DataTable();

			// DataTable.Load consumes one result set, moves the reader to the next one and closes
			// it when none remain. The IsClosed checks keep the second Load from running on a
			// closed reader.
			using (SqlDataReader reader = command.ExecuteReader())
			{
				if (!reader.IsClosed) dtUserResponses.Load(reader);
				if (!reader.IsClosed) dtSteps.Load(reader);
				reader.Close();
			}			

			List<DelegateQueueItem> items = new List<DelegateQueueItem>();
			foreach (DataRow dr in dtUserResponses.Rows)
			{
				// Build a queue item for each user response
				DelegateQueueItem item = new DelegateQueueItem();
				item.UserId = dr["UserId"].ToNullableInt();
				item.UserDisplayName = User.ParseDisplayName(dr["FirstName"].ToString(), 
					dr["LastName"].ToString());
				item.PrimaryDelegateDisplayName = User.ParseDisplayName(dr["PrimaryDelegateFirstName"].ToString(), 
					dr["PrimaryDelegateLastName"].ToString());
				item.SecondaryDelegateDisplayName = User.ParseDisplayName(dr["SecondaryDelegateFirstName"].ToString(), 
					dr["SecondaryDelegateLastName"].ToString());
				item.ResponseId = dr["ResponseId"].ToNullableInt();
				item.ResponseType = dr["ResponseType"].ToString();
				item.Status = dr["Status"].ToString();
				item.CvFileName = dr["CvFileName"].ToString();
				item.CvStatus = dr["CvStatus"].ToEnum<CvStatus>(CvStatus.NotUploaded);
				// Takes the first step row with the same owner and workflow type as the response,
				// because the step rows carry no response id.
				DataRow workflowStep = dtSteps.AsEnumerable().FirstOrDefault(x =>
					x["WorkflowUserId"].ToNullableInt() == item.UserId &&
					x["WorkflowType"].ToString() == item.ResponseType);
					
				// Every listed response can be viewed; the recall and move flags keep their
				// initial values unless set below.
				item.CanView = true;
				if (null == workflowStep)
				{
					// The response is not in workflow
					item.CanMoveToNext = false;
					item.CanMoveToPrevious = false;
				}
				else
				{
					string level = workflowStep["StepUserType"].ToString();
					string levelUser = User.ParseDisplayName(workflowStep["StepUserFirstName"].ToString(),
						workflowStep["StepUserLastName"].ToString());
					// Reads as the step user's type, a dash and their display name, e.g. "Division
					// Chief - " followed by the name.
					item.Level = string.Format("{0} - {1}", level, levelUser);

					// Can I recall this response?
					if (workflowStep["PreviousStepUserId"].ToNullableInt() == _user.Id)
					{
						item.CanRecall = true;
					}
					
					// Only the user assigned to the current step may send the response forward or
					// back.
					if (workflowStep["StepUserId"].ToNullableInt() == _user.Id)
					{
						item.CanMoveToNext = true;
						item.CanMoveToPrevious = true;
					}
				}
				items.Add(item);
			}
			return items;
		}
    }
}
