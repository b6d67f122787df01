/*
 * Builds the queue a department chair sees: responses of other users who either belong to the
 * chair's department or have the chair as a step anywhere in their workflow, limited to one
 * evaluation year and a last-name prefix. One SQL batch returns the response rows and then the
 * current-step rows. Both are loaded into DataTables, and each response is matched to its step by
 * owner id and response type to set the Level label and the recall and move flags. The current
 * user must have a Department, because its Id is read when the parameters are added.
 */
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class DelegateQueueItemsForDepartmentChairQuery : IMultipleItemQuery<DelegateQueueItem>
    {
        private User _user = null;
        private QueueShowFilter _showFilter = QueueShowFilter.CurrentlyChecking;
        private int? _yearFilter = null;
        private string _nameFilter = string.Empty;

		public DelegateQueueItemsForDepartmentChairQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
        {
            _user = user;
            _showFilter = showFilter;
			_yearFilter = yearFilter;
			_nameFilter = nameFilter;
        }

        #region IMultipleItemQuery<DelegateQueueItem> Members

        public List<DelegateQueueItem> Execute(SqlCommand command)
        {

            StringBuilder sb = new StringBuilder();
            // Response rows with owner and delegate names. DISTINCT folds the duplicates produced
            // when the chair holds several steps in the owner's workflows, since wsd matches each
            // of them.
            sb.Append("SELECT DISTINCT ");
            sb.Append("    u.FirstName AS FirstName, u.LastName AS LastName, ");
            sb.Append("    r.UserId AS UserId, r.Id AS ResponseId, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, ");
            sb.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            sb.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            sb.Append("FROM ");
            sb.Append("    [partners].Responses r ");
            sb.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            // wsd ignores workflow type and position, so any step row naming the current user
            // counts. As an outer join it still lets department members through when the chair has
            // no step in their workflow.
            sb.Append("    LEFT OUTER JOIN [partners].WorkflowSteps wsd ON r.UserId = wsd.WorkflowUserId AND wsd.StepUserId = @userId ");
            sb.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            sb.Append("    LEFT OUTER JOIN [partners].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            sb.Append("    LEFT OUTER JOIN [partners].Users upd ON u.PrimaryDelegateId = upd.Id ");
            sb.Append("    LEFT OUTER JOIN [partners].Users usd ON u.SecondaryDelegateId = usd.Id ");
            sb.Append("WHERE ");
            sb.Append("    u.Id <> @userId ");
            // Scope rule: a response is listed when its owner is in the chair's department or wsd
            // found a step for the chair. For example, an owner from another department appears
            // only if one of their workflow steps names the chair.
            sb.Append("    AND (u.DepartmentId = @departmentId OR wsd.StepUserId IS NOT NULL) ");
            sb.Append("    AND e.Year = @yearFilter ");
            sb.Append("    AND u.LastName LIKE @nameFilter ");
            // CurrentlyChecking narrows the list to responses whose current step is held by the
            // chair. Responses with no current step row also drop out, because the outer-joined
            // StepUserId is null.
            if (_showFilter == QueueShowFilter.CurrentlyChecking)
            {
                sb.Append("    AND ws.StepUserId = @userId ");
            }

            // Step lookup for the same scope, not narrowed by the show filter, so it has a row for
            // every listed response that has a current step. PreviousStepUserId is null at the
            // first position.
            sb.Append("SELECT DISTINCT ");
            sb.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            sb.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            sb.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            sb.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            sb.Append("FROM ");
            sb.Append("    [partners].Responses r ");
            sb.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            sb.Append("    LEFT OUTER JOIN [partners].WorkflowSteps wsd ON r.UserId = wsd.WorkflowUserId AND wsd.StepUserId = @userId ");
            sb.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            sb.Append("    LEFT OUTER JOIN [partners].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            sb.Append("    LEFT OUTER JOIN [partners].WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            sb.Append("    LEFT OUTER JOIN [partners].Users uStep ON ws.StepUserId = uStep.Id ");
            sb.Append("WHERE ");
            sb.Append("    u.Id <> @userId ");
            sb.Append("    AND (u.DepartmentId = @departmentId OR wsd.StepUserId IS NOT NULL) ");
            sb.Append("    AND e.Year = @yearFilter ");
            sb.Append("    AND u.LastName LIKE @nameFilter ");

            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            // Fails with a NullReferenceException when the user's Department is null, because its
            // Id is read directly.
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _user.Department.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = _yearFilter.ToDbInt();
            // Prefix match on last name; a null filter yields "%".
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";

            command.CommandText = sb.ToString();

            DataTable queueTable = new DataTable();
            DataTable queuePositionTable = new DataTable();
            using (SqlDataReader reader = command.ExecuteReader())
            {
                // Each Load consumes one result set and advances the reader, closing it after the
                // last one. That is why the second Load is guarded by IsClosed.
                if (!reader.IsClosed)
                    queueTable.Load(reader);

                if (!reader.IsClosed)
                    queuePositionTable.Load(reader);
                reader.Close();
            }

            List<DelegateQueueItem> queueItems = new List<DelegateQueueItem>();
            foreach (DataRow response in queueTable.Rows)
            {
                var item = new DelegateQueueItem();
                item.UserId = response["UserId"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(response["FirstName"].ToString(), response["LastName"].ToString());

                item.PrimaryDelegateDisplayName = User.ParseDisplayName(response["PrimaryDelegateFirstName"].ToString(), response["PrimaryDelegateLastName"].ToString());

                item.SecondaryDelegateDisplayName = User.ParseDisplayName(response["SecondaryDelegateFirstName"].ToString(), response["SecondaryDelegateLastName"].ToString());

                item.ResponseId = response["ResponseId"].ToNullableInt();
                item.ResponseType = response["ResponseType"].ToString();
                item.Status = response["Status"].ToString();
                item.CvFileName = response["CvFileName"].ToString();
                item.CvStatus = response["CvStatus"].ToEnum(CvStatus.Pending);

                // The step row is picked by owner id and response type, the same pair that
                // identifies a workflow in the join. Without a match both move flags are false and
                // Level stays unset.
                DataRow responseQueuePosition = queuePositionTable.AsEnumerable().FirstOrDefault(x => x["WorkflowUserId"].ToNullableInt() == item.UserId && x["WorkflowType"].ToString() == item.ResponseType);
                item.CanView = true;
                if (null == responseQueuePosition)
                {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                }
                else
                {
                    // "User" marks a response that currently sits with its owner. Any other holder
                    // is labelled with its UserType, so Level reads as a type, a dash and the
                    // holder's display name.
                    string type = responseQueuePosition["StepUserId"].ToNullableInt() == response["UserId"].ToNullableInt()
                        ? "User" : responseQueuePosition["StepUserType"].ToString();
                    string name = User.ParseDisplayName(responseQueuePosition["StepUserFirstName"].ToString(), responseQueuePosition["StepUserLastName"].ToString());

                    item.Level = string.Format("{0} - {1}", type, name);

                    // The chair may recall a response it passed on, recognised by holding the step
                    // one position before the current one.
                    if (responseQueuePosition["PreviousStepUserId"].ToNullableInt() == _user.Id)
                    {
                        item.CanRecall = true;
                    }

                    // Move actions are set only when the chair holds the current step.
                    if (responseQueuePosition["StepUserId"].ToNullableInt() == _user.Id)
                    {
                        item.CanMoveToNext = true;
                        item.CanMoveToPrevious = true;
                    }
                }

                queueItems.Add(item);
            }

            return queueItems;
        }

        #endregion
    }
}
