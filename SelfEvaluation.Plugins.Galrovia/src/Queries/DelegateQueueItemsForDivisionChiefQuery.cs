/*
 * Holds three read-only queries for division-level screens.
 * DelegateQueueItemsForDivisionChiefQuery runs a two-statement SQL batch through a caller-supplied
 * SqlCommand: one result set holds responses and the other holds the current workflow step of
 * each. It joins the two in memory to set each queue row's level and permissions.
 * PossibleSuperiorsForDivisionQuery builds an NHibernate criteria query over users.
 * OppeIndividualReportItemsQuery reads one user's OPPE fields for a year, and each Execute adds
 * its own parameters to the command it is given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using NHibernate;
using NHibernate.Criterion;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries {
    public class DelegateQueueItemsForDivisionChiefQuery : IMultipleItemQuery<DelegateQueueItem> {

        /// <summary>
        /// Supplies the current user's id, which is excluded from the rows and compared with step
        /// users, and the user's divisions, which scope the rows. PrimaryDivision must be non-null
        /// when Execute runs.
        /// </summary>
        private User _user = null;
        private QueueShowFilter _showFilter = QueueShowFilter.ShowResponsesInMyQueue;
        private int? _yearFilter = null;
        private string _nameFilter = string.Empty;

        public DelegateQueueItemsForDivisionChiefQuery(
            User user,
            QueueShowFilter showFilter,
            int? yearFilter,
            string nameFilter) {

            _user = user;
            _showFilter = showFilter;
            _yearFilter = yearFilter;
            _nameFilter = nameFilter;
        }

        /// <summary>
        /// Returns one item per distinct row of the first statement; the second statement only
        /// feeds Level and the permission flags.
        /// </summary>
        public List<DelegateQueueItem> Execute(SqlCommand command) {

            StringBuilder sql = new StringBuilder();

            // The first statement selects responses of users whose primary division is either of
            // the current user's divisions, or whose secondary division is one of them when the
            // response is of type 'Secondary'. It also returns the names of the author and of both
            // delegates.
            sql.Append("SELECT DISTINCT ");
            sql.Append("    u.FirstName AS FirstName, u.LastName AS LastName, ");
            sql.Append("    r.UserId AS UserId, r.Id AS ResponseId, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, ");
            sql.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            sql.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            sql.Append("FROM ");
            sql.Append("    Responses r ");
            sql.Append("    INNER JOIN Users u ON r.UserId = u.Id AND (u.PrimaryDivisionId = @primaryDivisionId ");
            sql.Append("        OR (u.SecondaryDivisionId = @primaryDivisionId AND r.ResponseType = 'Secondary') ");
            sql.Append("        OR u.PrimaryDivisionId = @secondaryDivisionId ");
            sql.Append("        OR (u.SecondaryDivisionId = @secondaryDivisionId AND r.ResponseType = 'Secondary')) ");
            sql.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            // ws is the workflow step at the response's current position for its type; the left
            // join keeps responses that have no such step.
            sql.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            sql.Append("    LEFT OUTER JOIN Users upd ON u.PrimaryDelegateId = upd.Id ");
            sql.Append("    LEFT OUTER JOIN Users usd ON u.SecondaryDelegateId = usd.Id ");
            sql.Append("WHERE ");
            sql.Append("    u.Id <> @userId ");
            sql.Append("    AND e.Year = @yearFilter ");
            sql.Append("    AND u.LastName LIKE @nameFilter ");
            // Keeps only responses whose type the author is flagged as required for; for example,
            // a 'Secondary' response needs SecondaryEvaluationRequired = 'Yes'.
            sql.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
            sql.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

            // With ShowResponsesInMyQueue, only responses whose current step belongs to the
            // current user remain. This also drops responses without a step, because ws.StepUserId
            // is then NULL.
            if (_showFilter == QueueShowFilter.ShowResponsesInMyQueue) {
                sql.Append("    AND ws.StepUserId = @userId ");
            }

            // The second statement in the same batch repeats the scope and filters but not the
            // queue filter. For each workflow it returns the current step user and the user of the
            // preceding step.
            sql.Append("SELECT DISTINCT ");
            sql.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            sql.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            sql.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType, ");
            sql.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            sql.Append("FROM ");
            sql.Append("    Responses r ");
            sql.Append("    INNER JOIN Users u ON r.UserId = u.Id AND (u.PrimaryDivisionId = @primaryDivisionId ");
            sql.Append("        OR (u.SecondaryDivisionId = @primaryDivisionId AND r.ResponseType = 'Secondary') ");
            sql.Append("        OR u.PrimaryDivisionId = @secondaryDivisionId ");
            sql.Append("        OR (u.SecondaryDivisionId = @secondaryDivisionId AND r.ResponseType = 'Secondary')) ");
            sql.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            sql.Append("    LEFT OUTER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            // Position - 1 picks the preceding step; for example, current position 3 joins the
            // step at position 2. At the first step there is none, so PreviousStepUserId is NULL.
            sql.Append("    LEFT OUTER JOIN WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND ws.Position - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            sql.Append("    LEFT OUTER JOIN Users uStep ON ws.StepUserId = uStep.Id ");
            sql.Append("WHERE ");
            sql.Append("    u.Id <> @userId ");
            sql.Append("    AND e.Year = @yearFilter ");
            sql.Append("    AND u.LastName LIKE @nameFilter ");
            sql.Append("    AND ((u.EvaluationRequired = 'Yes' AND r.responseType = 'Primary') ");
            sql.Append("        OR (u.SecondaryEvaluationRequired = 'Yes' AND r.responseType = 'Secondary')) ");

            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            command.Parameters.Add("@primaryDivisionId", SqlDbType.Int).Value = _user.PrimaryDivision.Id;
            // A user without a secondary division passes 0 for @secondaryDivisionId.
            command.Parameters.Add("@secondaryDivisionId", SqlDbType.Int).Value = _user.SecondaryDivision == null ? 0 : _user.SecondaryDivision.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = DBValue.FromNullableInt(_yearFilter);
            // Matches by last-name prefix: "Sm" becomes "Sm%". A null or empty filter becomes "%",
            // which matches every non-null last name.
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";

            command.CommandText = sql.ToString();

            DataTable tableResults = new DataTable();
            DataTable tableSteps = new DataTable();

            // DataTable.Load reads one result set and moves the reader to the next, closing the
            // reader after the last one. The IsClosed checks therefore skip the second Load if the
            // batch yielded only one set.
            using (SqlDataReader reader = command.ExecuteReader()) {
                if (!reader.IsClosed) tableResults.Load(reader);
                if (!reader.IsClosed) tableSteps.Load(reader);
                reader.Close();
            }

            List<DelegateQueueItem> list = new List<DelegateQueueItem>();

            foreach (DataRow row in tableResults.Rows) {
                DelegateQueueItem item = new DelegateQueueItem();
                item.UserId = row["UserId"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
                item.PrimaryDelegateDisplayName = User.ParseDisplayName(row["PrimaryDelegateFirstName"].ToString(), row["PrimaryDelegateLastName"].ToString());
                item.SecondaryDelegateDisplayName = User.ParseDisplayName(row["SecondaryDelegateFirstName"].ToString(), row["SecondaryDelegateLastName"].ToString());
                item.ResponseId = row["ResponseId"].ToNullableInt();
                item.ResponseType = row["ResponseType"].ToString();
                item.Status = row["Status"].ToString();
                // A NULL CvFileName becomes an empty string through ToString; NotAdded is passed
                // as the fallback for CvStatus.
                item.CvFileName = row["CvFileName"].ToString();
                item.CvStatus = row["CvStatus"].ToEnum(CvStatus.NotAdded);

                // Matches on author id and response type, the same keys the SQL used to join the
                // workflow step; if several rows qualify, the first one is used.
                DataRow rowStep = tableSteps.AsEnumerable().FirstOrDefault(x =>
                    x["WorkflowUserId"].ToNullableInt() == item.UserId &&
                    x["WorkflowType"].ToString() == item.ResponseType);

                item.CanView = true; // default to true for division chiefs
                // Without a current step, no Level is set and the item cannot be moved; CanRecall
                // keeps its default.
                if (rowStep == null) {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                } else {
                    string level = rowStep["StepUserType"].ToString();
                    string levelName = User.ParseDisplayName(rowStep["StepUserFirstName"].ToString(), rowStep["StepUserLastName"].ToString());
                    // Level reads as the step user's type, a dash and their display name, such as
                    // "Division Chief - " followed by the name.
                    item.Level = string.Format("{0} - {1}", level, levelName);
                    // The current user may recall the response when they held the step just before
                    // the current one.
                    if (rowStep["PreviousStepUserId"].ToNullableInt() == _user.Id) {
                        item.CanRecall = true;
                    }
                    // Only the user holding the current step may move the response in either
                    // direction.
                    if (rowStep["StepUserId"].ToNullableInt() == _user.Id) {
                        item.CanMoveToNext = true;
                        item.CanMoveToPrevious = true;
                    }
                }

                list.Add(item);
            }
            return list;
        }
    }

    /// <summary>
    /// Returns users with CanBeLinkedUser true that match any of three criteria, which are built
    /// below and combined with OR.
    /// </summary>
    public class PossibleSuperiorsForDivisionQuery : IMultipleEntityQuery<User> {

        private int _departmentId;
        private int _divisionId;

        public PossibleSuperiorsForDivisionQuery(int departmentId, int divisionId) {
            _departmentId = departmentId;
            _divisionId = divisionId;
        }

        public List<User> Execute(ISession session) {
            // Matches users in the given department who have no primary division.
            ICriterion departmentChairman =
                Restrictions.And(
                    Restrictions.And(
                        Restrictions.Eq("Department.Id", _departmentId),
                        Restrictions.IsNull("PrimaryDivision.Id")
                    ),
                    Restrictions.Eq("CanBeLinkedUser", true)
                );

            // Matches users in the given division who have no primary subdivision.
            ICriterion divisionChairman =
                Restrictions.And(
                    Restrictions.And(
                        Restrictions.Eq("PrimaryDivision.Id", _divisionId),
                        Restrictions.IsNull("PrimarySubdivision.Id")
                    ),
                    Restrictions.Eq("CanBeLinkedUser", true)
                );

            // Matches users of type "Division Chief" whose secondary division is the given one and
            // who have no secondary subdivision.
            ICriterion centerTeamLeaderOfSecondaryDivision =
                Restrictions.And(
                    Restrictions.And(
                        Restrictions.And(
                            Restrictions.Eq("SecondaryDivision.Id", _divisionId),
                            Restrictions.IsNull("SecondarySubdivision.Id")
                        ),
                        Restrictions.Eq("UserType", "Division Chief")
                    ),
                    Restrictions.Eq("CanBeLinkedUser", true)
                );

            List<User> list = session.CreateCriteria(typeof(User))
                .Add(Restrictions.Or(
                    Restrictions.Or(departmentChairman, divisionChairman),
                    centerTeamLeaderOfSecondaryDivision
                ))
                .List<User>().ToList();

            return list ?? new List<User>();
        }
    }

    /// <summary>
    /// Returns one item per response the given user has for evaluations of the given year, with
    /// that response's OPPE fields, meeting date and user details.
    /// </summary>
    public class OppeIndividualReportItemsQuery : IEntityListQuery<OppeIndividualReportItem> {

        private int _year = 0;
        private int _userId = 0;

        public OppeIndividualReportItemsQuery(int year, int userId) {
            _year = year;
            _userId = userId;
        }

        public List<OppeIndividualReportItem> Execute(SqlCommand command) {

            StringBuilder sql = new StringBuilder();

            sql.Append("SELECT ");
            sql.Append("    r.ResponseType, r.OppeClinicalCredentials, r.OppeQualityAssessed, r.OppeIssuesDiscussed, r.OppeComments, ");
            sql.Append("    r.MeetingDate, u.Id AS UserId, u.FirstName, u.LastName, u.UserType ");
            sql.Append("FROM ");
            sql.Append("    Responses r ");
            sql.Append("    INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            sql.Append("    INNER JOIN Users u ON r.UserId = u.Id ");
            sql.Append("WHERE ");
            sql.Append("    e.Year = @year AND r.UserId = @userId ");

            command.CommandText = sql.ToString();
            command.Parameters.Add("@year", SqlDbType.Int).Value = DBValue.FromNullableInt(_year);
            command.Parameters.Add("@userId", SqlDbType.Int).Value = DBValue.FromNullableInt(_userId);

            SqlDataReader reader = command.ExecuteReader();
            DataTable tableFeedback = new DataTable();
            // If the reader has no rows, the table stays empty and the method returns an empty
            // list.
            if (!reader.IsClosed && reader.HasRows) {
                tableFeedback.Load(reader);
            }
            reader.Close();

            List<OppeIndividualReportItem> list = new List<OppeIndividualReportItem>();
            foreach (DataRow row in tableFeedback.Rows) {
                OppeIndividualReportItem item = new OppeIndividualReportItem();
                item.OppeClinicalCredentials = row["OppeClinicalCredentials"].ToNullableBool();
                item.OppeQualityAssessed = row["OppeQualityAssessed"].ToNullableBool();
                item.OppeIssuesDiscussed = row["OppeIssuesDiscussed"].ToNullableBool();
                // A NULL comment becomes an empty string through ToString.
                item.OppeComments = row["OppeComments"].ToString();
                item.MeetingDate = row["MeetingDate"].ToNullableDateTime();
                item.UserId = row["UserId"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(row["FirstName"].ToString(), row["LastName"].ToString());
                item.UserType = row["UserType"].ToString();
                item.ResponseType = row["ResponseType"].ToString();
                list.Add(item);
            }

            return list;
        }
    }
}
