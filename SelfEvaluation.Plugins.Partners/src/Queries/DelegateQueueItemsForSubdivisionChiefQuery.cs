/*
 * Builds a subdivision chief's approval queue. It uses the same two-result-set batch as the
 * division version, but users are matched through the chief's primary subdivision. The first set
 * lists responses from other users for the chosen year and last-name prefix. The second set lists
 * each response's current and previous workflow step. Execute joins the two sets in memory, by
 * user and workflow type, into DelegateQueueItem rows with level text and move and recall flags.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class DelegateQueueItemsForSubdivisionChiefQuery : IMultipleItemQuery<DelegateQueueItem>
    {
        #region Private Members
        private User _user = null;
        private QueueShowFilter _showFilter = QueueShowFilter.AwaitingYourApproval;
        private int? _yearFilter = null;
        /// <summary>
        /// Execute appends '%' to make a prefix match, so "Jo" finds Jones and Johnson, and an
        /// empty string matches any non-null last name.
        /// </summary>
        private string _nameFilter = string.Empty;
        #endregion

        #region Public Members
        public DelegateQueueItemsForSubdivisionChiefQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
        {
            _user = user;
            _showFilter = showFilter;
            _yearFilter = yearFilter;
            _nameFilter = nameFilter;
        }

        public List<DelegateQueueItem> Execute(SqlCommand command)
        {
            var builder = new StringBuilder();

            // This call returns a list of responses.
            builder.Append("SELECT DISTINCT ");
            builder.Append("    u.FirstName AS FirstName, u.LastName AS LastName, ");
            builder.Append("    r.UserId AS UserId, r.Id AS ResponseId, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, ");
            builder.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            builder.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            builder.Append("FROM ");
            builder.Append("    [partners].Responses r ");
            // A primary subdivision match counts for any response. A secondary subdivision match
            // counts only when the response type is 'Secondary'.
            builder.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id AND (u.PrimarySubdivisionId = @subdivisionId ");
            builder.Append("        OR (u.SecondarySubdivisionId = @subdivisionId AND r.ResponseType = 'Secondary')) ");
            builder.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            // This left join finds the step at the response's current WorkflowPosition. A response
            // without one still appears, with null step columns, unless the approval filter is
            // applied.
            builder.Append("    LEFT OUTER JOIN [partners].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            builder.Append("    LEFT OUTER JOIN [partners].Users upd ON u.PrimaryDelegateId = upd.Id ");
            builder.Append("    LEFT OUTER JOIN [partners].Users usd ON u.SecondaryDelegateId = usd.Id ");
            builder.Append("WHERE ");
            builder.Append("    u.Id <> @userId ");
            builder.Append("    AND e.Year = @yearFilter ");
            builder.Append("    AND u.LastName LIKE @nameFilter ");

            // Only AwaitingYourApproval adds this condition. It limits the rows to responses whose
            // current step is assigned to this user and drops responses with no current step.
            if (_showFilter == QueueShowFilter.AwaitingYourApproval)
            {
                builder.Append("    AND ws.StepUserId = @userId ");
            }

            // This call returns the workflow step information for each step and possible level of the evaluation.
            builder.Append("SELECT DISTINCT ");
            builder.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            builder.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            builder.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            builder.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            builder.Append("FROM ");
            builder.Append("    [partners].Responses r ");
            builder.Append("    INNER JOIN [partners].Users u ON r.UserId = u.Id AND (u.PrimarySubdivisionId = @subdivisionId ");
            builder.Append("        OR (u.SecondarySubdivisionId = @subdivisionId AND r.ResponseType = 'Secondary')) ");
            builder.Append("    INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            builder.Append("    LEFT OUTER JOIN [partners].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            // Looks up the step one position earlier in the same workflow. When none exists,
            // PreviousStepUserId is null.
            builder.Append("    LEFT OUTER JOIN [partners].WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            builder.Append("    LEFT OUTER JOIN [partners].Users uStep ON ws.StepUserId = uStep.Id ");
            builder.Append("WHERE ");
            builder.Append("    u.Id <> @userId ");
            builder.Append("    AND e.Year = @yearFilter ");
            builder.Append("    AND u.LastName LIKE @nameFilter ");

            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = _user.PrimarySubdivision.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = _yearFilter.ToDbInt();
            // A name filter longer than 49 characters plus the '%' does not fit the 50-character
            // parameter size.
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";
            command.CommandText = builder.ToString();

            var responses = new DataTable();
            var stepItems = new DataTable();
            using (var reader = command.ExecuteReader())
            {
                // Each DataTable.Load reads one result set and advances the reader, so the
                // response rows come first and the step rows second. IsClosed prevents loading
                // from a reader that has already closed.
                if (!reader.IsClosed) responses.Load(reader);
                if (!reader.IsClosed) stepItems.Load(reader);
                reader.Close();
            }

            // Iterate over each response and build a DelegateQueueItem for it.  For
            // each item, find its associated workstep step item(s) and, if available,
            // store information about it on the item.
            var list = new List<DelegateQueueItem>();
            foreach (var row in responses.Rows.Cast<DataRow>())
            {
                var item = new DelegateQueueItem();
                item.UserId = row["UserId"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
                item.PrimaryDelegateDisplayName = User.ParseDisplayName(row["PrimaryDelegateFirstName"].ToString(), row["PrimaryDelegateLastName"].ToString());
                item.SecondaryDelegateDisplayName = User.ParseDisplayName(row["SecondaryDelegateFirstName"].ToString(), row["SecondaryDelegateLastName"].ToString());
                item.ResponseId = row["ResponseId"].ToNullableInt();
                item.ResponseType = row["ResponseType"].ToString();
                item.Status = row["Status"].ToString();
                item.CvFileName = row["CvFileName"].ToString();
                item.CvStatus = row["CvStatus"].ToEnum(CvStatus.PaperCV);

                // If several step rows share the user and workflow type, FirstOrDefault picks the
                // first one.
                var stepRows = stepItems.AsEnumerable().Where(x => x["WorkflowUserId"].ToNullableInt() == item.UserId && x["WorkflowType"].ToString() == item.ResponseType);
                var stepRow = stepRows.FirstOrDefault();

                // View access is granted to every item. Only the flags set below depend on the
                // step rows.
                item.CanView = true;

                // A response with no matching step cannot be moved, and CanRecall stays at its
                // default.
                if (null == stepRow)
                {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                }
                else
                {
                    var stepUserId = stepRow["StepUserId"].ToNullableInt();
                    var responseUserId = row["UserId"].ToNullableInt();

                    // A response owner who holds their own current step is labelled "User"; for
                    // example, user 7 at a step owned by user 7 gives "User - <name>". Anyone else
                    // is labelled with their UserType.
                    var stepUserType = stepUserId == responseUserId ? "User" : stepRow["StepUserType"].ToString();
                    var stepUserName = User.ParseDisplayName(stepRow["StepUserFirstName"].ToString(), stepRow["StepUserLastName"].ToString());
                    item.Level = string.Format("{0} - {1}", stepUserType, stepUserName);

                    stepUserId = stepRow["PreviousStepUserId"].ToNullableInt();
                    // Recall is allowed only for the user of the immediately preceding step.
                    if (stepUserId == _user.Id) { item.CanRecall = true; }

                    stepUserId = stepRow["StepUserId"].ToNullableInt();
                    // Both moves are granted only when this user owns the current step.
                    if (stepUserId == _user.Id) { item.CanMoveToNext = true; item.CanMoveToPrevious = true; }
                }

                list.Add(item);
            }

            return list;
        }
        #endregion
    }
}
