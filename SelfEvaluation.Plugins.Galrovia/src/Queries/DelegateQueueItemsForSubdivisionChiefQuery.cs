/*
 * Builds the delegate queue for a subdivision chief from one SQL batch holding two SELECT
 * statements that share the same joins and filters. The first returns one row per response with
 * the owner and delegate names. The second returns the current workflow step and the previous
 * step's user for each workflow. Execute loads both result sets in order, then pairs each response
 * row with its step row by workflow user id and response type. From that pairing it sets the
 * display level and the CanRecall and CanMoveToNext/Previous flags relative to the chief's own
 * user id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using SelfEvaluation.Helpers;
using System.Data;
using System.Data.SqlClient;
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
    public class DelegateQueueItemsForSubdivisionChiefQuery : IMultipleItemQuery<DelegateQueueItem>
    {
        private User _user = null;
        private QueueShowFilter _showFilter = QueueShowFilter.ItemsThatRequireAction;
        private int? _yearFilter = null;
        private string _nameFilter = string.Empty;

        public DelegateQueueItemsForSubdivisionChiefQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
        {
            _user = user;
            _showFilter = showFilter;
            _yearFilter = yearFilter;
            _nameFilter = nameFilter;
        }

        /// <summary>
        /// The command is supplied by the caller. This method only adds parameters and sets
        /// CommandText, so it expects a command with no parameters of the same names already added.
        /// </summary>
        public List<DelegateQueueItem> Execute(SqlCommand command)
        {
            StringBuilder query = new StringBuilder();

            query.Append("SELECT DISTINCT ");
            query.Append("    u.FirstName AS FirstName, u.LastName AS LastName, ");
            query.Append("    r.UserId AS UserId, r.Id AS ResponseId, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, ");
            query.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            query.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            query.Append("FROM ");
            query.Append("    Responses r ");
            // Matches owners whose primary subdivision is either of the chief's subdivisions.
            // Owners who are only secondary members of those subdivisions match just for their
            // 'Secondary' responses.
            query.Append("    INNER JOIN Users u ON r.UserId = u.Id AND (u.PrimarySubdivisionId = @primarySubdivisionId ");
            query.Append("        OR (u.SecondarySubdivisionId = @primarySubdivisionId AND r.ResponseType = 'Secondary') ");
            query.Append("        OR u.PrimarySubdivisionId = @secondarySubdivisionId ");
            query.Append("        OR (u.SecondarySubdivisionId = @secondarySubdivisionId AND r.ResponseType = 'Secondary')) ");
            query.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            query.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            query.Append("    LEFT OUTER JOIN Users upd ON u.PrimaryDelegateId = upd.Id ");
            query.Append("    LEFT OUTER JOIN Users usd ON u.SecondaryDelegateId = usd.Id ");
            query.Append("WHERE ");
            query.Append("    u.Id <> @userId ");
            query.Append("    AND e.Year = @yearFilter ");
            query.Append("    AND u.LastName LIKE @nameFilter ");
            query.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
            query.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

            // This filter is added only to the first SELECT, so the step set can hold rows for
            // workflows the response set left out. Those rows are never matched below.
            if (_showFilter == QueueShowFilter.ItemsThatRequireAction)
            {
                query.Append("    AND ws.StepUserId = @userId ");
            }

            // No separator is appended here, so the two SELECT statements run as one batch and
            // return two result sets in this order.
            query.Append("SELECT DISTINCT ");
            query.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            query.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            query.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            query.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            query.Append("FROM ");
            query.Append("    Responses r ");
            query.Append("    INNER JOIN Users u ON r.UserId = u.Id AND (u.PrimarySubdivisionId = @primarySubdivisionId ");
            query.Append("        OR (u.SecondarySubdivisionId = @primarySubdivisionId AND r.ResponseType = 'Secondary') ");
            query.Append("        OR u.PrimarySubdivisionId = @secondarySubdivisionId ");
            query.Append("        OR (u.SecondarySubdivisionId = @secondarySubdivisionId AND r.ResponseType = 'Secondary')) ");
            query.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            query.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            // Joins the step one position before the current one. For a response at position 3,
            // wsPrevious is the step at position 2 of the same workflow.
            query.Append("    LEFT OUTER JOIN WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            query.Append("    LEFT OUTER JOIN Users uStep ON ws.StepUserId = uStep.Id ");
            query.Append("WHERE ");
            query.Append("    u.Id <> @userId ");
            query.Append("    AND e.Year = @yearFilter ");
            query.Append("    AND u.LastName LIKE @nameFilter ");
            query.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
            query.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            command.Parameters.Add("@primarySubdivisionId", SqlDbType.Int).Value = _user.PrimarySubdivision.Id;
            // When the chief has no secondary subdivision, 0 is sent instead of NULL, so the
            // secondary-subdivision comparisons only match rows whose id equals 0.
            command.Parameters.Add("@secondarySubdivisionId", SqlDbType.Int).Value = _user.SecondarySubdivision != null ? _user.SecondarySubdivision.Id : 0;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = DBValue.FromNullableInt(_yearFilter);
            // Prefix match on last name: "Sm" becomes "Sm%" and matches "Smith". A null or empty
            // filter becomes "%" because C# concatenation treats null as empty.
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";
            command.CommandText = query.ToString();

            DataTable results = new DataTable();
            DataTable stepResults = new DataTable();

            // DataTable.Load reads the current result set and advances the reader to the next one.
            // It closes the reader once no result sets remain, so the IsClosed checks keep the
            // second Load from running on a closed reader.
            using (SqlDataReader reader = command.ExecuteReader())
            {
                if (!reader.IsClosed) results.Load(reader);
                if (!reader.IsClosed) stepResults.Load(reader);

                reader.Close();
            }

            List<DelegateQueueItem> items = new List<DelegateQueueItem>();

            foreach (DataRow row in results.Rows)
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
                item.CvStatus = row["CvStatus"].ToEnum<CvStatus>(CvStatus.None);

                // Takes the first step row whose workflow user and type match this response. With
                // no match, the move flags are false and CanRecall keeps its default.
                DataRow stepRow = stepResults.AsEnumerable().FirstOrDefault(x => x["WorkflowUserId"].ToNullableInt() == item.UserId &&
                    x["WorkflowType"].ToString() == item.ResponseType);
                item.CanView = true;

                if (null == stepRow)
                {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                }
                else
                {
                    string stepType = stepRow["StepUserType"].ToString();
                    string stepName = User.ParseDisplayName(stepRow["StepUserFirstName"].ToString(), stepRow["StepUserLastName"].ToString());
                    // For example, a step held by a Division Chief gives "Division Chief - "
                    // followed by that user's parsed display name.
                    item.Level = string.Format("{0} - {1}", stepType, stepName);

                    // The chief may recall an item they passed on: the step just before the
                    // current one belongs to them.
                    if (stepRow["PreviousStepUserId"].ToNullableInt() == _user.Id)
                    {
                        item.CanRecall = true;
                    }

                    // The current step belongs to the chief, so they can push the item forward or
                    // send it back.
                    if (stepRow["StepUserId"].ToNullableInt() == _user.Id)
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
