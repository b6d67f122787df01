/*
 * Builds one SQL batch with two SELECT statements over the responses of the viewer's primary
 * subdivision, then turns the first result set into DelegateQueueItem objects and uses the second
 * to fill in workflow details. Both statements share the same joins and the same filters on year,
 * last-name prefix and excluding the viewer; only the first is narrowed by the MyQueue filter.
 * Each item is matched to a row of the second set by owner id and response type, and that row
 * decides the Level label and whether the viewer may recall the item or move it along the
 * workflow.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using System.Data;

namespace SelfEvaluation.Plugins.Priraria.Queries
{
    /// <summary>
    /// Retrieves the queue items of a subdivision for its chief
    /// </summary>
    public class DelegateQueueItemsForSubdivisionChiefQuery : IMultipleItemQuery<DelegateQueueItem>
    {
        #region Private Members

        /// <summary>
        /// The viewer: their Id is excluded from the results and compared against step users, and
        /// their primary subdivision picks which responses are listed.
        /// </summary>
        private User _user = null;
        private QueueShowFilter _showFilter = QueueShowFilter.MyQueue;
        private int? _yearFilter = null;
        private string _nameFilter = string.Empty;

        #endregion

        /// <summary>
        /// Initializes an instance of this query
        /// </summary>
        /// <param name="user"></param>
        /// <param name="showFilter"></param>
        /// <param name="yearFilter"></param>
        /// <param name="nameFilter"></param>
        public DelegateQueueItemsForSubdivisionChiefQuery(User user, QueueShowFilter showFilter,
            int? yearFilter, string nameFilter)
        {
            _user = user;
            _showFilter = showFilter;
            _yearFilter = yearFilter;
            _nameFilter = nameFilter;
        }

        /// <summary>
        /// Executes the query and returns a list of queue items
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public List<DelegateQueueItem> Execute(SqlCommand command)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.Append("SELECT DISTINCT ");
            sqlBuilder.Append("    u.FirstName AS FirstName, u.LastName AS LastName, ");
            sqlBuilder.Append("    r.UserId AS UserId, r.Id AS ResponseId, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, ");
            sqlBuilder.Append("    e.Id AS EvaluationId, e.Year AS EvaluationYear, e.ReviewType AS EvaluationReviewType, ");
            sqlBuilder.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            sqlBuilder.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    [priraria].Responses r ");
            sqlBuilder.Append("    INNER JOIN [priraria].Users u ON r.UserId = u.Id AND (u.PrimarySubdivisionId = @subdivisionId ");
            sqlBuilder.Append("        OR (u.SecondarySubdivisionId = @subdivisionId AND r.ResponseType = 'Secondary')) ");
            sqlBuilder.Append("    INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            sqlBuilder.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            sqlBuilder.Append("    LEFT OUTER JOIN [priraria].Users upd ON u.PrimaryDelegateId = upd.Id ");
            sqlBuilder.Append("    LEFT OUTER JOIN [priraria].Users usd ON u.SecondaryDelegateId = usd.Id ");
            sqlBuilder.Append("WHERE ");
            sqlBuilder.Append("    u.Id <> @userId ");
            sqlBuilder.Append("    AND e.Year = @yearFilter ");
            sqlBuilder.Append("    AND u.LastName LIKE @nameFilter ");
            
            // MyQueue keeps only items whose current workflow step belongs to the viewer; because
            // ws is outer-joined, this also drops items with no current step. Other filter values
            // list the whole subdivision.
            if (_showFilter == QueueShowFilter.MyQueue)
            {
                sqlBuilder.Append("    AND ws.StepUserId = @userId ");
            }
            
                // The second statement follows the first with no separator; SQL Server runs them
                // as one batch, so the reader returns two result sets. This statement ignores the
                // MyQueue filter, so step details exist for every item the first set can return.
                sqlBuilder.Append("SELECT DISTINCT ");
            sqlBuilder.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            sqlBuilder.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            sqlBuilder.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            sqlBuilder.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    [priraria].Responses r ");
            sqlBuilder.Append("    INNER JOIN [priraria].Users u ON r.UserId = u.Id AND (u.PrimarySubdivisionId = @subdivisionId ");
            sqlBuilder.Append("        OR (u.SecondarySubdivisionId = @subdivisionId AND r.ResponseType = 'Secondary')) ");
            sqlBuilder.Append("    INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            sqlBuilder.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            // Joins the step one position before the current one; for an item at position 3 this
            // is step 2, whose user becomes PreviousStepUserId and drives CanRecall.
            sqlBuilder.Append("    LEFT OUTER JOIN [priraria].WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            sqlBuilder.Append("    LEFT OUTER JOIN [priraria].Users uStep ON ws.StepUserId = uStep.Id ");
            sqlBuilder.Append("WHERE ");
            sqlBuilder.Append("    u.Id <> @userId ");
            sqlBuilder.Append("    AND e.Year = @yearFilter ");
            sqlBuilder.Append("    AND u.LastName LIKE @nameFilter ");
            
            // Setup command parameters and execute
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            // Requires _user.PrimarySubdivision to be set; its Id is the subdivision whose
            // responses are listed.
            command.Parameters.Add("@subdivisionId", SqlDbType.Int).Value = _user.PrimarySubdivision.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = _yearFilter.ToDbInt();
            // The trailing % makes this a prefix match on last name: "An" becomes "An%" and
            // matches any last name starting with An. An empty or null filter becomes "%", which
            // matches every non-null last name.
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";

            // Prepare the command and execute
            command.CommandText = sqlBuilder.ToString();
            DataTable stepsTable = new DataTable();
            DataTable possibleStepsTable = new DataTable();
            using (SqlDataReader reader = command.ExecuteReader())
            {
                // DataTable.Load moves the reader to its next result set after reading one and
                // closes the reader when none remain, so these checks load the first set into
                // stepsTable and the second into possibleStepsTable.
                if (!reader.IsClosed)
                    stepsTable.Load(reader);

                if (!reader.IsClosed)
                    possibleStepsTable.Load(reader);

                reader.Close();
            }

            List<DelegateQueueItem> resultList = new List<DelegateQueueItem>();

            foreach (DataRow stepRow in stepsTable.Rows)
            {
                DelegateQueueItem item = new DelegateQueueItem();


                item.UserId = stepRow["UserId"].ToNullableInt();
                item.UserDisplayName =
                    User.ParseDisplayName(stepRow["FirstName"].ToString(), stepRow["LastName"].ToString());

                item.PrimaryDelegateDisplayName =
                    User.ParseDisplayName(stepRow["PrimaryDelegateFirstName"].ToString(), stepRow["PrimaryDelegateLastName"].ToString());

                item.SecondaryDelegateDisplayName =
                    User.ParseDisplayName(stepRow["SecondaryDelegateFirstName"].ToString(), stepRow["SecondaryDelegateLastName"].ToString());

                item.ResponseId = stepRow["ResponseId"].ToNullableInt();
                item.ResponseType = stepRow["ResponseType"].ToString();
                item.Status = stepRow["Status"].ToString();
                item.ReviewType = stepRow["EvaluationReviewType"].ToString();
                item.CvFileName = stepRow["CvFileName"].ToString();
                item.CvStatus = stepRow["CvStatus"].ToEnum(CvStatus.NoCv);


                // Looks up the workflow row for the same owner and response type, the pair the
                // second statement's step join is keyed on.
                DataRow listOfUsersSteps = possibleStepsTable.AsEnumerable().FirstOrDefault(x =>
                    x["WorkflowUserId"].ToNullableInt() == item.UserId && x["WorkflowType"].ToString() == item.ResponseType);

                item.CanView = true;  // If the user is able to read a user they can view their responses.

                // Without a matching workflow row no current step can be resolved, so both move
                // actions stay disabled; CanRecall is set nowhere except the previous-step check
                // below.
                if (null == listOfUsersSteps)
                {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                }
                else
                {
                    var stepUserId = listOfUsersSteps["StepUserId"].ToNullableInt();
                    var wfUserId = stepRow["UserId"].ToNullableInt();

                    // When the step is assigned to the response owner, the label reads "User"
                    // instead of the step user's type, giving Level values such as "User -
                    // <display name>".
                    string stepUserType = (stepUserId == wfUserId) ? "User" : listOfUsersSteps["StepUserType"].ToString();

                    string name = User.ParseDisplayName(listOfUsersSteps["StepUserFirstName"].ToString(),
                        listOfUsersSteps["StepUserLastName"].ToString());
                    item.Level = string.Format("{0} - {1}",
                        stepUserType, name);

                    var prevStepUserId = listOfUsersSteps["PreviousStepUserId"].ToNullableInt();
                    // The viewer can recall an item they passed on, that is, when the user of the
                    // step just before the current one is the viewer.
                    if (prevStepUserId == _user.Id)
                    {
                        item.CanRecall = true;
                    }

                    // Only the user holding the current step may push the item forward or back.
                    if (stepUserId == _user.Id)
                    {
                        item.CanMoveToNext = true;
                        item.CanMoveToPrevious = true;
                    }
                }
                resultList.Add(item);
            }

            return resultList;
        }
    }
}
