/*
 * Loads the current user's own evaluation responses across all years as FacultyQueueItem objects,
 * newest year first and then by response type. A single SQL batch returns those responses with
 * their evaluation status, then the current workflow step of each response with its holder and the
 * holder of the previous step. The two result sets go into DataTables, and each response is paired
 * with its step row by ResponseId. That pairing builds a Level label and the recall and edit
 * flags, both of which are withheld once the evaluation is Archived.
 */
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace SelfEvaluation.Plugins.Partners.Queries
{
    public class FacultyQueueItemsEntityQuery : IEntityListQuery<FacultyQueueItem>
    {
        private User _user = null;

        public FacultyQueueItemsEntityQuery(User user)
        {
            _user = user;
        }

        #region IEntityListQuery<FacultyQueueItem> Members

        public List<FacultyQueueItem> Execute(SqlCommand command)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT ");
            sb.Append("    e.Id AS EvaluationId, e.Year AS EvaluationYear, ");
            sb.Append("    e.Status AS EvaluationStatus, ");
            sb.Append("    r.Id AS ResponseId, r.Status, r.ResponseType, r.CvFileName, r.CvStatus, ");
            sb.Append("    r.WorkflowPosition, r.WorkflowTask ");
            sb.Append("FROM ");
            sb.Append("    [partners].Responses r ");
            sb.Append("    INNER JOIN [partners].Evaluations e ON e.Id = r.EvaluationId ");
            sb.Append("    INNER JOIN [partners].Users u ON u.Id = r.UserId ");
            sb.Append("WHERE ");
            sb.Append("    u.Id = @userId ");
            sb.Append("ORDER BY ");
            sb.Append("    e.Year DESC, r.ResponseType ASC ");

            // The INNER JOIN to ws drops responses whose WorkflowPosition matches no step, so
            // those get an empty Level and no actions below.
            sb.Append("SELECT ");
            sb.Append("    r.Id AS ResponseId, ws.WorkflowUserId, ws.WorkflowType, ");
            sb.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            sb.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            sb.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            sb.Append("FROM ");
            sb.Append("    [partners].Responses r ");
            sb.Append("    INNER JOIN [partners].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            sb.Append("    LEFT OUTER JOIN [partners].WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            sb.Append("    LEFT OUTER JOIN [partners].Users uStep ON ws.StepUserId = uStep.Id ");
            sb.Append("WHERE ");
            sb.Append("    r.UserId = @userId ");
            sb.Append("ORDER BY ");
            sb.Append("    r.Id ");

            command.CommandText = sb.ToString();
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;

            DataTable responseTable = new DataTable();
            DataTable queuePositionTable = new DataTable();
            using (SqlDataReader reader = command.ExecuteReader())
            {
                // The first Load advances the reader to the second result set, and the IsClosed
                // check covers a reader that was closed after the last one.
                if (!reader.IsClosed)
                    responseTable.Load(reader);

                if (!reader.IsClosed)
                    queuePositionTable.Load(reader);
                reader.Close();
            }

            List<FacultyQueueItem> queueItems = new List<FacultyQueueItem>();
            foreach (DataRow response in responseTable.Rows)
            {
                FacultyQueueItem item = new FacultyQueueItem();
                item.EvaluationId = response["EvaluationId"].ToNullableInt();
                item.EvaluationYear = response["EvaluationYear"].ToNullableInt();
                item.ResponseId = response["ResponseId"].ToNullableInt();
                item.ResponseType = response["ResponseType"].ToString().ToNonNullString();
                item.Status = response["Status"].ToNonNullString();
                item.CvFileName = response["CvFileName"].ToString();
                item.CvStatus = response["CvStatus"].ToEnum(CvStatus.Pending);
                item.CanView = true;
                // Matched by ResponseId, so each response gets the step row of its own workflow.
                // The ORDER BY on r.Id does not affect this lookup.
                DataRow responseQueuePosition = queuePositionTable.AsEnumerable().FirstOrDefault(x => x["ResponseId"].ToNullableInt() == response["ResponseId"].ToNullableInt());
                if (null == responseQueuePosition)
                {
                    item.Level = string.Empty;
                }
                else
                {
                    string type = responseQueuePosition["StepUserType"].ToString();
                    string name = User.ParseDisplayName(responseQueuePosition["StepUserFirstName"].ToString(), responseQueuePosition["StepUserLastName"].ToString());
                    string workflowTask = response["WorkflowTask"].ToString();
                    // Level joins the holder's type, the holder's name and the response's
                    // WorkflowTask, separated by " - ".
                    item.Level = string.Format("{0} - {1} - {2}", type, name, workflowTask);

                    // Recall needs the current user to hold the step right before the current one,
                    // and the evaluation must not be Archived.
                    if (responseQueuePosition["PreviousStepUserId"].ToNullableInt() == _user.Id &&
                        response["EvaluationStatus"].ToString() != "Archived")
                    {
                        item.CanRecall = true;
                    }

                    // Holding the current step grants editing and clears any recall set just
                    // above. For example, a user holding steps 1 and 2 with the response at step 2
                    // gets CanEdit true and CanRecall false.
                    if (responseQueuePosition["StepUserId"].ToNullableInt() == _user.Id && response["EvaluationStatus"].ToString() != "Archived")
                    {
                        item.CanRecall = false;
                        item.CanEdit = true;
                    }
                }

                queueItems.Add(item);
            }

            return queueItems;
        }

        #endregion
    }
}
