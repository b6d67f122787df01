/*
 * Builds the work queue that an administrator sees for faculty responses in one evaluation year.
 * Execute sends one SQL batch. The batch first collects the responses in scope into a table
 * variable. It then returns four result sets: the response rows, each response's current workflow
 * step, its previous step, and the chairs and chiefs under the administrator's assignments. These
 * sets are joined in memory. If a chair or chief holds the current step, the item can move forward
 * or back; if one holds the previous step, the item can be recalled. The show filter decides
 * whether items that cannot move are kept.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class DelegateQueueItemsForFacultyAdminQuery : IMultipleItemQuery<DelegateQueueItem>
    {
        User _user = null;
        /// <summary>
        /// The constructor always overwrites this default.
        /// </summary>
        QueueShowFilter _showFilter = QueueShowFilter.Minimal;
        int? _yearFilter = null;
        /// <summary>
        /// Execute appends % to this value to make a last-name prefix. A null or empty value
        /// therefore becomes %, which matches every last name that is not null.
        /// </summary>
        string _nameFilter = string.Empty;

        public DelegateQueueItemsForFacultyAdminQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
        {
            _user = user;
            _showFilter = showFilter;
            _yearFilter = yearFilter;
            _nameFilter = nameFilter;
        }

        /// <summary>
        /// Sets the given command's text and parameters, runs it once, and shapes the rows of the
        /// four result sets into queue items.
        /// </summary>
        public List<DelegateQueueItem> Execute(SqlCommand command)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            // The table variable holds the responses in scope, so the four later SELECTs share one
            // set and do not repeat the assignment joins.
            sqlBuilder.Append("DECLARE @responses TABLE ( ");
            sqlBuilder.Append("    ResponseId INT, ");
            sqlBuilder.Append("    ResponseType NVARCHAR(50), ");
            sqlBuilder.Append("    ResponseStatus NVARCHAR(50), ");
            sqlBuilder.Append("    CvFileName NVARCHAR(255), ");
            sqlBuilder.Append("    CvStatus NVARCHAR(10), ");
            sqlBuilder.Append("    WorkflowPosition INT, ");
            sqlBuilder.Append("    UserId INT ");
            sqlBuilder.Append(") ");

            // Select responses for "Primary" faculty members based on AdministratorAssignments..\
            sqlBuilder.Append("INSERT INTO ");
            sqlBuilder.Append("	@responses ");
            // DISTINCT collapses the duplicate rows that appear when several of this
            // administrator's assignments cover the same user.
            sqlBuilder.Append("SELECT DISTINCT ");
            sqlBuilder.Append("	r.Id, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, r.WorkflowPosition, uPrimary.Id ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    [partners].AdministratorAssignments aa ");
            sqlBuilder.Append("    INNER JOIN [partners].Users uPrimary ON aa.DepartmentId = uPrimary.DepartmentId ");
            // A null DivisionId or SubdivisionId on the assignment acts as a wildcard, because
            // ISNULL swaps in the user's own value. For example, assignment division NULL and user
            // division 7 gives 7 = 7, a match. Assignment division 3 and user division 7 gives no
            // match. A null user division compares as 0.
            sqlBuilder.Append("        AND ISNULL(aa.DivisionId, ISNULL(uPrimary.PrimaryDivisionId, 0)) = ISNULL(uPrimary.PrimaryDivisionId, 0) ");
            sqlBuilder.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(uPrimary.PrimarySubdivisionId, 0)) = ISNULL(uPrimary.PrimarySubdivisionId, 0) ");
            // There is no ResponseType condition here, so every response of a user placed by
            // primary division enters the table, whatever its type.
            sqlBuilder.Append("    INNER JOIN [partners].Responses r ON uPrimary.Id = r.UserId ");
            sqlBuilder.Append("	INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            sqlBuilder.Append("WHERE ");
            sqlBuilder.Append("	aa.UserId = @userId ");
            sqlBuilder.Append("    AND e.Year = @yearFilter ");
            // @nameFilter ends in %, so this is a prefix match on last name.
            sqlBuilder.Append("    AND uPrimary.LastName LIKE @nameFilter ");

            // Select responses for "Secondary" faculty members based on AdministratorAssignments...
            sqlBuilder.Append("INSERT INTO ");
            sqlBuilder.Append("	@responses ");
            sqlBuilder.Append("SELECT DISTINCT ");
            sqlBuilder.Append("	r.Id, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, r.WorkflowPosition, uSecondary.Id ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    [partners].AdministratorAssignments aa ");
            sqlBuilder.Append("    INNER JOIN [partners].Users uSecondary ON aa.DepartmentId = uSecondary.DepartmentId ");
            sqlBuilder.Append("        AND ISNULL(aa.DivisionId, ISNULL(uSecondary.SecondaryDivisionId, 0)) = ISNULL(uSecondary.SecondaryDivisionId, 0) ");
            sqlBuilder.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(uSecondary.SecondarySubdivisionId, 0)) = ISNULL(uSecondary.SecondarySubdivisionId, 0) ");
            // Through the secondary placement, only Secondary responses are taken.
            sqlBuilder.Append("    INNER JOIN [partners].Responses r ON uSecondary.Id = r.UserId AND r.ResponseType = 'Secondary' ");
            sqlBuilder.Append("	INNER JOIN [partners].Evaluations e ON r.EvaluationId = e.Id ");
            sqlBuilder.Append("WHERE ");
            // Skips responses the first insert already added, so a user matched by both placements
            // adds each response only once.
            sqlBuilder.Append("    NOT EXISTS (SELECT * FROM @responses WHERE ResponseId = r.Id) ");
            sqlBuilder.Append("	AND aa.UserId = @userId ");
            sqlBuilder.Append("    AND e.Year = @yearFilter ");
            sqlBuilder.Append("    AND uSecondary.LastName LIKE @nameFilter ");

            // Query result set #1.
            sqlBuilder.Append("SELECT ");
            sqlBuilder.Append("    u.Id AS UserId, u.FirstName, u.LastName, ");
            sqlBuilder.Append("    r.ResponseId, r.ResponseType, r.ResponseStatus AS Status, r.CvFileName, r.CvStatus, ");
            sqlBuilder.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            sqlBuilder.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    @responses r ");
            sqlBuilder.Append("	INNER JOIN [partners].Users u ON r.UserId = u.Id ");
            // The left joins keep faculty members who have no delegate; their delegate name
            // columns come back null.
            sqlBuilder.Append("    LEFT OUTER JOIN [partners].Users upd ON u.PrimaryDelegateId = upd.Id ");
            sqlBuilder.Append("    LEFT OUTER JOIN [partners].Users usd ON u.SecondaryDelegateId = usd.Id ");

            // Query result set #2.
            sqlBuilder.Append("SELECT ");
            sqlBuilder.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            sqlBuilder.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            sqlBuilder.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    @responses r ");
            // Picks the step whose Position equals the response's WorkflowPosition, for the same
            // owner and workflow type. This is the step the response currently sits at.
            sqlBuilder.Append("    INNER JOIN [partners].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            sqlBuilder.Append("    INNER JOIN [partners].Users uStep ON ws.StepUserId = uStep.Id ");

            // Query result set #3.
            sqlBuilder.Append("SELECT ");
            sqlBuilder.Append("    wsPrevious.WorkflowUserId, wsPrevious.WorkflowType, ");
            sqlBuilder.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    @responses r ");
            // Same match, one position earlier. If no step row exists at that earlier position,
            // the response gets no row here.
            sqlBuilder.Append("    INNER JOIN [partners].WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND r.WorkflowPosition - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");

            // Query result set #4.
            sqlBuilder.Append("SELECT DISTINCT ");
            sqlBuilder.Append("    u.* ");
            sqlBuilder.Append("FROM ");
            sqlBuilder.Append("    [partners].AdministratorAssignments aa ");
            sqlBuilder.Append("    INNER JOIN [partners].Users u ON aa.DepartmentId = u.DepartmentId ");
            // Unlike in the inserts, a null division or subdivision on the assignment is not a
            // wildcard here. It matches only users whose primary value is also null or 0.
            sqlBuilder.Append("        AND ISNULL(aa.DivisionId, 0) = ISNULL(u.PrimaryDivisionId, 0) ");
            sqlBuilder.Append("        AND ISNULL(aa.SubdivisionId, 0) = ISNULL(u.PrimarySubdivisionId, 0) ");
            sqlBuilder.Append("WHERE ");
            sqlBuilder.Append("    aa.UserId = @userId ");
            // Only chairs and chiefs are returned. Below, this set decides which steps the
            // administrator can act on.
            sqlBuilder.Append("    AND (u.UserType = 'Department Chair' ");
            sqlBuilder.Append("        OR u.UserType = 'Division Chief' ");
            sqlBuilder.Append("        OR u.UserType = 'Subdivision Chief') ");

            // _user must not be null, because its Id is read with no check.
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = _yearFilter.ToDbInt();
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";

            command.CommandText = sqlBuilder.ToString();

            DataTable resultSet1 = new DataTable();
            DataTable resultSet2 = new DataTable();
            DataTable resultSet3 = new DataTable();
            DataTable resultSet4 = new DataTable();
            // Each DataTable.Load reads one result set and moves the reader to the next, closing
            // it after the last one. The Load calls must therefore follow the SELECT order of the
            // batch. The IsClosed checks stop reading once no result sets are left.
            using (SqlDataReader rdr = command.ExecuteReader())
            {
                if (!rdr.IsClosed) resultSet1.Load(rdr);
                if (!rdr.IsClosed) resultSet2.Load(rdr);
                if (!rdr.IsClosed) resultSet3.Load(rdr);
                if (!rdr.IsClosed) resultSet4.Load(rdr);
                rdr.Close();
            }

            List<DelegateQueueItem> delegateQueueItems = new List<DelegateQueueItem>();
            foreach (DataRow dr in resultSet1.Rows)
            {
                // Delegate names are parsed even when the left joins returned nulls, because
                // ToString on DBNull gives an empty string.
                DelegateQueueItem item = new DelegateQueueItem()
                {
                    UserId = dr["UserId"].ToNullableInt(),
                    UserDisplayName = User.ParseDisplayName(dr["FirstName"].ToString(), dr["LastName"].ToString()),
                    PrimaryDelegateDisplayName = User.ParseDisplayName(dr["PrimaryDelegateFirstName"].ToString(), dr["PrimaryDelegateLastName"].ToString()),
                    SecondaryDelegateDisplayName = User.ParseDisplayName(dr["SecondaryDelegateFirstName"].ToString(), dr["SecondaryDelegateLastName"].ToString()),
                    ResponseId = dr["ResponseId"].ToNullableInt(),
                    ResponseType = dr["ResponseType"].ToString(),
                    Status = dr["Status"].ToString(),
                    CvFileName = dr["CvFileName"].ToString(),
                    CvStatus = dr["CvStatus"].ToEnum<CvStatus>(CvStatus.Invalid)
                };

                // Steps are matched on owner and response type, not on response id, and the first
                // matching row wins.
                DataRow currentStep = resultSet2.AsEnumerable().FirstOrDefault(x =>
                    x["WorkflowUserId"].ToNullableInt() == item.UserId
                    && x["WorkflowType"].ToString() == item.ResponseType);

                DataRow previousStep = resultSet3.AsEnumerable().FirstOrDefault(x =>
                    x["WorkflowUserId"].ToNullableInt() == item.UserId
                    && x["WorkflowType"].ToString() == item.ResponseType);

                // Every item can be viewed; only the move and recall flags depend on who holds the
                // steps.
                item.CanView = true;
                // With no current step the item cannot move, its Level stays unset, and CanRecall
                // is not touched.
                if (null == currentStep)
                {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                }
                else
                {
                    // If the faculty member holds the step, the level reads "User". Otherwise it
                    // uses the holder's UserType; for example, a Division Chief holder gives
                    // "Division Chief - " followed by the parsed name.
                    string resolvedType = currentStep["StepUserId"].ToNullableInt() == dr["UserId"].ToNullableInt() ? "User" : currentStep["StepUserType"].ToString();
                    string resolvedName = User.ParseDisplayName(currentStep["StepUserFirstName"].ToString(), currentStep["StepUserLastName"].ToString());
                    item.Level = string.Format("{0} - {1}", resolvedType, resolvedName);

                    if (previousStep != null)
                    {
                        // Recall is allowed when the user at the previous position is one of the
                        // chairs or chiefs from result set 4.
                        DataRow matchingAdminRow = resultSet4.AsEnumerable().FirstOrDefault(x => x["Id"].ToNullableInt() == previousStep["PreviousStepUserId"].ToNullableInt());
                        if (matchingAdminRow != null)
                        {
                            item.CanRecall = true;
                        }
                    }

                    // Movement in both directions is allowed only when the holder of the current
                    // step is one of those chairs or chiefs.
                    DataRow matchingRow = resultSet4.AsEnumerable().FirstOrDefault(x => x["Id"].ToNullableInt() == currentStep["StepUserId"].ToNullableInt());
                    if (matchingRow != null)
                    {
                        item.CanMoveToNext = true;
                        item.CanMoveToPrevious = true;
                    }
                }

                // All keeps every item. Any other filter keeps only the items the administrator
                // can move forward.
                if (_showFilter == QueueShowFilter.All)
                {
                    delegateQueueItems.Add(item);
                }
                else
                {
                    if (item.CanMoveToNext)
                    {
                        delegateQueueItems.Add(item);
                    }
                }
            }

            return delegateQueueItems;
        }
    }
}
