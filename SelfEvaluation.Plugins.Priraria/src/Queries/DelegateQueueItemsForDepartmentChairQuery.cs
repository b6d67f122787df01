/*
 * Builds and runs one two-statement SQL batch that lists other users' evaluation responses this
 * user may see, then turns each response row into a DelegateQueueItem with a level label and
 * action flags. The first result set has one row per response, with the owner's and delegates'
 * names. The second has the current workflow step of each response and the user of the step before
 * it. Execute loads both sets from one reader in that order, pairs each response with the first
 * workflow row of the same owner and response type, and sets the move and recall flags by
 * comparing step user ids with this user's id.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Priraria.Queries
{
    /// <summary>
    /// Retrieves the delegate queue items from a department chairs perspective.
    /// </summary>
    public class DelegateQueueItemsForDepartmentChairQuery : IMultipleItemQuery<DelegateQueueItem>
    {
        /// <summary>
        /// The querying user; Execute reads both its Id and Department.Id, so Department must be
        /// set or Execute throws a NullReferenceException.
        /// </summary>
        private User _user = null;
        /// <summary>
        /// With CanEdit, only the first statement is narrowed to responses whose current step
        /// belongs to this user, so only those rows become items.
        /// </summary>
        private QueueShowFilter _showFilter = QueueShowFilter.CanEdit;
        private int? _yearFilter = null;
        /// <summary>
        /// Used as a last-name prefix: "Ab" is sent as "Ab%"; a null or empty filter becomes "%",
        /// which matches every non-null last name.
        /// </summary>
        private string _nameFilter = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public DelegateQueueItemsForDepartmentChairQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
        {
            // Only stores the filters; no database work happens until Execute.
            _user = user;
            _showFilter = showFilter;
            _yearFilter = yearFilter;
            _nameFilter = nameFilter;
        }

        /// <summary>
        /// Executes the query and returns its item.
        /// </summary>
        public List<DelegateQueueItem> Execute(SqlCommand command)
        {
            StringBuilder commandText = new StringBuilder();

            // First statement: the response rows that become queue items.
            commandText.Append("SELECT DISTINCT ");
            commandText.Append("    u.FirstName AS FirstName, u.LastName AS LastName, ");
            commandText.Append("    r.UserId AS UserId, r.Id AS ResponseId, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, ");
            commandText.Append("    e.Id AS EvaluationId, e.Year AS EvaluationYear, e.ReviewType AS EvaluationReviewType, ");
            commandText.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            commandText.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            commandText.Append("FROM ");
            commandText.Append("    [priraria].Responses r ");
            commandText.Append("    INNER JOIN [priraria].Users u ON r.UserId = u.Id ");
            // wsd is any step of the owner's workflow that this user holds; it lets in owners from
            // other departments, and DISTINCT folds the duplicates that several such steps would
            // cause.
            commandText.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps wsd ON r.UserId = wsd.WorkflowUserId AND wsd.StepUserId = @userId ");
            commandText.Append("    INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            // ws is the current step: the one at the response's WorkflowPosition in the workflow
            // of its ResponseType.
            commandText.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            // Delegates are left-joined, so a missing delegate yields DBNull, whose ToString gives
            // an empty name.
            commandText.Append("    LEFT OUTER JOIN [priraria].Users upd ON u.PrimaryDelegateId = upd.Id ");
            commandText.Append("    LEFT OUTER JOIN [priraria].Users usd ON u.SecondaryDelegateId = usd.Id ");
            commandText.Append("WHERE ");
            // The user's own responses are never listed.
            commandText.Append("    u.Id <> @userId ");
            commandText.Append("    AND (u.DepartmentId = @departmentId OR wsd.StepUserId IS NOT NULL) ");
            commandText.Append("    AND e.Year = @yearFilter ");
            commandText.Append("    AND u.LastName LIKE @nameFilter ");
            // The CanEdit filter is appended before the second SELECT starts, so it applies to the
            // first statement only.
            if (_showFilter == QueueShowFilter.CanEdit)
            {
                commandText.Append("    AND ws.StepUserId = @userId ");
            }

            // Second statement: same FROM and WHERE, plus the previous step and the current step's
            // user.
            commandText.Append("SELECT DISTINCT ");
            commandText.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            commandText.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            commandText.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            commandText.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            commandText.Append("FROM ");
            commandText.Append("    [priraria].Responses r ");
            commandText.Append("    INNER JOIN [priraria].Users u ON r.UserId = u.Id ");
            commandText.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps wsd ON r.UserId = wsd.WorkflowUserId AND wsd.StepUserId = @userId ");
            commandText.Append("    INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            commandText.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            // wsPrevious is the step at position one lower; at the first position there is none
            // and PreviousStepUserId is DBNull.
            commandText.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            commandText.Append("    LEFT OUTER JOIN [priraria].Users uStep ON ws.StepUserId = uStep.Id ");
            commandText.Append("WHERE ");
            commandText.Append("    u.Id <> @userId ");
            commandText.Append("    AND (u.DepartmentId = @departmentId OR wsd.StepUserId IS NOT NULL) ");
            commandText.Append("    AND e.Year = @yearFilter ");
            commandText.Append("    AND u.LastName LIKE @nameFilter ");

            // Both statements share these four parameters.
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            command.Parameters.Add("@departmentId", SqlDbType.Int).Value = _user.Department.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = _yearFilter.ToDbInt();
            // The VarChar size of 50 caps the length of the prefix with its "%".
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";

            command.CommandText = commandText.ToString();

            DataTable dtResponse = new DataTable();
            DataTable dtWorkflow = new DataTable();
            // DataTable.Load moves the reader to the next result set when it finishes and closes
            // it when none is left, so the first Load takes the responses and the second the
            // workflow rows; the IsClosed checks skip a Load once the reader has closed.
            using (SqlDataReader reader = command.ExecuteReader())
            {
                if (!reader.IsClosed) dtResponse.Load(reader);
                if (!reader.IsClosed) dtWorkflow.Load(reader);

                reader.Close();
            }

            List<DelegateQueueItem> items = new List<DelegateQueueItem>();

            // One item per response row; workflow rows only add to it.
            foreach (DataRow row in dtResponse.Rows)
            {
                DelegateQueueItem item = new DelegateQueueItem();

                item.UserId = row["UserId"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
                item.PrimaryDelegateDisplayName = User.ParseDisplayName(row["PrimaryDelegateFirstName"].ToString(), row["PrimaryDelegateLastName"].ToString());
                item.SecondaryDelegateDisplayName = User.ParseDisplayName(row["SecondaryDelegateFirstName"].ToString(), row["SecondaryDelegateLastName"].ToString());
                item.ResponseId = row["ResponseId"].ToNullableInt();
                item.ResponseType = row["ResponseType"].ToString();
                item.Status = row["Status"].ToString();
                item.ReviewType = row["EvaluationReviewType"].ToString();
                item.CvFileName = row["CvFileName"].ToString();
                // CvStatus.None is passed as the fallback value for this column.
                item.CvStatus = row["CvStatus"].ToEnum<CvStatus>(CvStatus.None);

                //get the form at the current level of its workflow
                DataRow rowCurrent = dtWorkflow.AsEnumerable().FirstOrDefault(x => x["WorkflowUserId"].ToNullableInt() == item.UserId && x["WorkflowType"].ToString() == item.ResponseType);

                // Every listed item is viewable; the other flags depend on the workflow row.
                item.CanView = true;
                // With no workflow row both move flags are false and Level is not set.
                if (rowCurrent == null)
                {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                }
                else
                {
                    //level indicator
                    string stepUserType = (rowCurrent["StepUserId"].ToNullableInt() == row["UserId"].ToNullableInt()) ? "User" : rowCurrent["StepUserType"].ToString();
                    string stepUserDisplayName = User.ParseDisplayName(rowCurrent["StepUserFirstName"].ToString(), rowCurrent["StepUserLastName"].ToString());
                    // Gives, for example, "User - name" when the owner holds the step, otherwise
                    // the step user's type, such as "Department Chair - name".
                    item.Level = string.Format("{0} - {1}", stepUserType, stepUserDisplayName);

                    // Recall is offered when this user held the step just before the current one.
                    if (rowCurrent["PreviousStepUserId"].ToNullableInt() == _user.Id)
                    {
                        item.CanRecall = true;
                    }

                    // Only the holder of the current step may move the response forward or back.
                    if (rowCurrent["StepUserId"].ToNullableInt() == _user.Id)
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
