/*
 * Builds the faculty member's own queue. One batched command returns the user's responses with
 * their evaluation, then the current workflow step of each response with the user who holds it and
 * the user who held the step before. Both result sets are loaded into tables. Each response row is
 * paired with its first step row by response id, which gives a display level and decides whether
 * the user may recall or edit the response.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
    public class FacultyQueueItemsEntityQuery : IEntityListQuery<FacultyQueueItem>
    {
        private User _user = null;

        public FacultyQueueItemsEntityQuery(User user)
        {
            _user = user;
        }

        public List<FacultyQueueItem> Execute(SqlCommand command)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("    e.Id AS EvaluationId, e.Year AS EvaluationYear, ");
            sb.Append("    e.Status AS EvaluationStatus, ");
            sb.Append("    r.Id AS ResponseId, r.Status, r.ResponseType, r.CvFileName, r.CvStatus, ");
            sb.Append("    r.WorkflowPosition, r.WorkflowTask ");
            sb.Append("FROM ");
            sb.Append("    Responses r ");
            sb.Append("    INNER JOIN Evaluations e ON e.Id = r.EvaluationId ");
            sb.Append("    INNER JOIN Users u ON u.Id = r.UserId ");
            sb.Append("WHERE ");
            sb.Append("    u.Id = @userId ");
            sb.Append("ORDER BY ");
            sb.Append("    e.Year DESC, r.ResponseType ASC ");
            sb.Append("SELECT ");
            sb.Append("    r.Id AS ResponseId, ws.WorkflowUserId, ws.WorkflowType, ");
            sb.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            sb.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            sb.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            sb.Append("FROM ");
            sb.Append("    Responses r ");
            // The step row is the one at the response's current position in the respondent's
            // workflow of the same type; because this is an inner join, a response whose position
            // has no step yields no row here and later gets an empty Level.
            sb.Append("    INNER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            // The previous step is the position minus one: a response at position 3 looks up step
            // 2, while one at position 1 finds none and leaves PreviousStepUserId null.
            sb.Append("    LEFT OUTER JOIN WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            sb.Append("    LEFT OUTER JOIN Users uStep ON ws.StepUserId = uStep.Id ");
            sb.Append("WHERE ");
            sb.Append("    r.UserId = @userId ");
            sb.Append("ORDER BY ");
            sb.Append("    r.Id ");

            command.CommandText = sb.ToString();
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;

            DataTable dt = new DataTable();
            DataTable wfdt = new DataTable();

            using (SqlDataReader reader = command.ExecuteReader())
            {
                // DataTable.Load reads one result set and moves the reader to the next, closing it
                // after the last, so the first table gets the responses and the second the
                // workflow steps.
                if (!reader.IsClosed) dt.Load(reader);
                if (!reader.IsClosed) wfdt.Load(reader);
                reader.Close();
            }

            List<FacultyQueueItem> list = new List<FacultyQueueItem>();

            foreach (DataRow response in dt.Rows)
            {
                FacultyQueueItem item = new FacultyQueueItem();
                item.EvaluationId = response["EvaluationId"].ToNullableInt();
                item.EvaluationYear = response["EvaluationYear"].ToNullableInt();
                item.ResponseId = response["ResponseId"].ToNullableInt();
                item.ResponseType = response["ResponseType"].ToString().ToNonNullString();
                item.Status = response["Status"].ToNonNullString();
                item.CvFileName = response["CvFileName"].ToString();
                item.CvStatus = response["CvStatus"].ToEnum<CvStatus>(CvStatus.NotUploaded);
                item.CanView = true;

                // Matches on response id; if several step rows share that id, only the first in
                // r.Id order is used.
                DataRow dr = wfdt.AsEnumerable().FirstOrDefault(x => x["ResponseId"].ToNullableInt() == response["ResponseId"].ToNullableInt());
                if (dr == null)
                {
                    item.Level = string.Empty;
                }
                else
                {
                    string level = dr["StepUserType"].ToString();
                    string faculty = User.ParseDisplayName(dr["StepUserFirstName"].ToString(), dr["StepUserLastName"].ToString());
                    string task = response["WorkflowTask"].ToString();

                    // Level reads as the step holder's user type, then their display name, then
                    // the response's workflow task, joined by " - ".
                    item.Level = string.Format("{0} - {1} - {2}", level, faculty, task);

                    // The user can recall a response they have just passed on: the previous step
                    // was theirs and the evaluation is not archived.
                    if (dr["PreviousStepUserId"].ToNullableInt() == _user.Id && dr["PreviousStepUserId"].ToNullableInt() != null && response["EvaluationStatus"].ToString() != "Archived")
                    {
                        item.CanRecall = true;
                    }

                    // This runs after the recall check, so a user who holds both the previous and
                    // the current step ends up able to edit but not recall; for example, id 7 at
                    // steps 2 and 3 gives CanRecall false and CanEdit true.
                    if (dr["StepUserId"].ToNullableInt() == _user.Id && dr["StepUserId"].ToNullableInt() != null && response["EvaluationStatus"].ToString() != "Archived")
                    {
                        item.CanRecall = false;
                        item.CanEdit = true;
                    }
                }

                list.Add(item);
            }

            return list;
        }
    }
}
