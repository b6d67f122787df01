/*
 * Builds the rows of a faculty member's own response queue from two SQL result sets sent in one
 * command. The first set lists every response of the user with its evaluation. The second set
 * gives, per response, the user at the current workflow step and the user at the step before it.
 * Each response row is matched to its step row by ResponseId. From that match it builds a display
 * string and decides whether the faculty user may recall or edit the response.
 */
using System.Linq;
using System.Collections.Generic;
using NHibernate.Event;
using NHibernate;
using NHibernate.Linq;
using SelfEvaluation.Plugins.Elrerex.Helpers;
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using System.Data.SqlClient;
using System;
using System.Text;
using System.Data;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Elrerex.Queries
{
    public class FacultyQueueItemsEntityQuery : SelfEvaluation.Domain.Queries.IEntityListQuery<SelfEvaluation.Domain.Entities.FacultyQueueItem>
    {
        private User _user = null;
        public FacultyQueueItemsEntityQuery(User user)
        {
            _user = user;
        }

        public List<FacultyQueueItem> Execute(SqlCommand command)
        {
            //Query to get faculty queues from faculty user id
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ");
            query.Append("    e.Id AS EvaluationId, e.Year AS EvaluationYear, ");
            query.Append("    e.Status AS EvaluationStatus, ");
            query.Append("    r.Id AS ResponseId, r.Status, r.ResponseType, r.CvFileName, r.CvStatus, ");
            query.Append("    r.WorkflowPosition, r.WorkflowTask ");
            query.Append("FROM ");
            query.Append("    Responses r ");
            query.Append("    INNER JOIN Evaluations e ON e.Id = r.EvaluationId ");
            query.Append("    INNER JOIN Users u ON u.Id = r.UserId ");
            query.Append("WHERE ");
            query.Append("    u.Id = @userId ");
            query.Append("ORDER BY ");
            query.Append("    e.Year DESC, r.ResponseType ASC ");

            //query to get the current workflow step user to help determine whether user can recall or not
            query.Append("SELECT ");
            query.Append("    r.Id AS ResponseId, ws.WorkflowUserId, ws.WorkflowType, ");
            query.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            query.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            query.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            query.Append("FROM ");
            query.Append("    Responses r ");
            query.Append("    INNER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            query.Append("    LEFT OUTER JOIN WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            query.Append("    LEFT OUTER JOIN Users uStep ON ws.StepUserId = uStep.Id ");
            query.Append("WHERE ");
            query.Append("    r.UserId = @userId ");
            query.Append("ORDER BY ");
            query.Append("    r.Id ");


            command.CommandText = query.ToString();
            command.Parameters.Add("@userId", System.Data.SqlDbType.Int).Value = _user.Id;

            DataTable responseTable = new DataTable();
            DataTable stepUserTable = new DataTable();

            using (SqlDataReader reader = command.ExecuteReader())
            {
                // DataTable.Load reads one result set and moves the reader to the next one,
                // closing it when none remain. The IsClosed checks stop the second Load from
                // running on a reader the first Load has already closed.
                if (!reader.IsClosed) responseTable.Load(reader);
                if (!reader.IsClosed) stepUserTable.Load(reader);
                reader.Close();
            }

            List<FacultyQueueItem> facultyQueueItems = new List<FacultyQueueItem>();

            foreach (DataRow response in responseTable.Rows)
            {
                FacultyQueueItem row = new FacultyQueueItem();

                row.EvaluationId = response["EvaluationId"].ToNullableInt();
                row.EvaluationYear = response["EvaluationYear"].ToNullableInt();
                row.ResponseId = response["ResponseId"].ToNullableInt();
                row.ResponseType = response["ResponseType"].ToString().ToNonNullString();
                row.Status = response["Status"].ToNonNullString();
                row.CvFileName = response["CvFileName"].ToString();
                // A CvStatus value that cannot be converted falls back to the enum's default.
                row.CvStatus = response["CvStatus"].ToEnum<CvStatus>(default(CvStatus));
                row.CanView = true;

                // This scans the whole step table for each response and takes the first match. A
                // response with no current step row gets an empty Level.
                DataRow stepInfo = stepUserTable.AsEnumerable().Where(x => x["ResponseId"].ToNullableInt() == response["ResponseId"].ToNullableInt()).FirstOrDefault();
                if (stepInfo == null) row.Level = String.Empty;
                else
                {
                    string level = stepInfo["StepUserType"].ToString();
                    string fullName = User.ParseDisplayName(stepInfo["StepUserFirstName"].ToString(), stepInfo["StepUserLastName"].ToString());
                    string task = response["WorkflowTask"].ToString();

                    //set faculty queue level and task
                    row.Level = String.Format("{0} - {1} - {2}", level, fullName, task);
                    
                    //determine if user can recall or edit
                    if (stepInfo["PreviousStepUserId"].ToNullableInt() == _user.Id && stepInfo["PreviousStepUserId"].ToNullableInt() != null && response["EvaluationStatus"].ToString() != "Archived")
                    {
                        row.CanRecall = true;
                    }

                    // If the user is at the current step, this runs after the recall check and
                    // overrides it. For example, with previous step user 7 and step user 7,
                    // CanRecall ends false and CanEdit ends true.
                    if (stepInfo["StepUserId"].ToNullableInt() == _user.Id && stepInfo["StepUserId"].ToNullableInt() != null && response["EvaluationStatus"].ToString() != "Archived")
                    {
                        //owners cannot recall even if previous user
                        row.CanRecall = false;
                        row.CanEdit = true;
                    }


                }

                facultyQueueItems.Add(row);
            }

            return facultyQueueItems;
        }
    }
}
