/*
 * Builds the queue of faculty evaluation responses that an administrator can see, and decides for
 * each one whether it can be moved forward, moved back or recalled. One SQL batch gathers the
 * responses into a table variable for one year and last-name prefix. These are responses whose
 * owners' department and primary or secondary division and subdivision fall under the
 * administrator's assignments. The batch then returns four result sets: response rows with user
 * and delegate names, each response's current workflow step, its previous step, and the chair or
 * chief users in the administrator's exactly assigned units. Execute loads these sets in order
 * into DataTables and matches them in memory by user and response type. Permissions depend on
 * whether the current or previous step user is among those chairs and chiefs, and the show filter
 * keeps either every item or only the forwardable ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Elrerex.Queries
{
    /// <summary>
    /// Runs on the caller's SqlCommand; the filters are fixed at construction and bound as
    /// parameters on each Execute.
    /// </summary>
    public class DelegateQueueItemsForFacultyAdminQuery : IMultipleItemQuery<DelegateQueueItem>
    {
        private User _user = null;
        private QueueShowFilter _showFilter = QueueShowFilter.Active;
        private int? _yearFilter = null;
        private string _nameFilter = string.Empty;

        public DelegateQueueItemsForFacultyAdminQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
        {
            _user = user;
            _showFilter = showFilter;
            _yearFilter = yearFilter;
            _nameFilter = nameFilter;
        }

        public List<DelegateQueueItem> Execute(SqlCommand command)
        {
            #region Query

            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("DECLARE @responses TABLE ( ");
            sbQuery.Append("    ResponseId INT, ");
            sbQuery.Append("    ResponseType NVARCHAR(50), ");
            sbQuery.Append("    ResponseStatus NVARCHAR(50), ");
            sbQuery.Append("    CvFileName NVARCHAR(255), ");
            sbQuery.Append("    CvStatus NVARCHAR(10), ");
            sbQuery.Append("    WorkflowPosition INT, ");
            sbQuery.Append("    UserId INT ");
            sbQuery.Append(") ");
            sbQuery.Append("INSERT INTO ");
            sbQuery.Append("	@responses ");
            // First pass: responses of users whose primary unit falls under one of the admin's
            // assignments. A null DivisionId or SubdivisionId on the assignment falls back to the
            // user's own value, so it matches any division or subdivision. For example, an
            // assignment with DepartmentId 5 and no division covers every user in department 5.
            // Responses of every type are taken here.
            sbQuery.Append("SELECT DISTINCT ");
            sbQuery.Append("	r.Id, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, r.WorkflowPosition, uPrimary.Id ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    AdministratorAssignments aa ");
            sbQuery.Append("    INNER JOIN Users uPrimary ON aa.DepartmentId = uPrimary.DepartmentId ");
            sbQuery.Append("        AND ISNULL(aa.DivisionId, ISNULL(uPrimary.PrimaryDivisionId, 0)) = ISNULL(uPrimary.PrimaryDivisionId, 0) ");
            sbQuery.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(uPrimary.PrimarySubdivisionId, 0)) = ISNULL(uPrimary.PrimarySubdivisionId, 0) ");
            sbQuery.Append("    INNER JOIN Responses r ON uPrimary.Id = r.UserId ");
            sbQuery.Append("	INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            sbQuery.Append("WHERE ");
            sbQuery.Append("	aa.UserId = @userId ");
            sbQuery.Append("    AND e.Year = @yearFilter ");
            sbQuery.Append("    AND uPrimary.LastName LIKE @nameFilter ");
            sbQuery.Append("INSERT INTO ");
            sbQuery.Append("	@responses ");
            // Second pass: only Secondary responses, matched against the user's secondary division
            // and subdivision with the same wildcard rule. NOT EXISTS skips responses the first
            // pass already stored, so each ResponseId enters @responses once.
            sbQuery.Append("SELECT DISTINCT ");
            sbQuery.Append("	r.Id, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, r.WorkflowPosition, uSecondary.Id ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    AdministratorAssignments aa ");
            sbQuery.Append("    INNER JOIN Users uSecondary ON aa.DepartmentId = uSecondary.DepartmentId ");
            sbQuery.Append("        AND ISNULL(aa.DivisionId, ISNULL(uSecondary.SecondaryDivisionId, 0)) = ISNULL(uSecondary.SecondaryDivisionId, 0) ");
            sbQuery.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(uSecondary.SecondarySubdivisionId, 0)) = ISNULL(uSecondary.SecondarySubdivisionId, 0) ");
            sbQuery.Append("    INNER JOIN Responses r ON uSecondary.Id = r.UserId AND r.ResponseType = 'Secondary' ");
            sbQuery.Append("	INNER JOIN Evaluations e ON r.EvaluationId = e.Id ");
            sbQuery.Append("WHERE ");
            sbQuery.Append("    NOT EXISTS (SELECT * FROM @responses WHERE ResponseId = r.Id) ");
            sbQuery.Append("	AND aa.UserId = @userId ");
            sbQuery.Append("    AND e.Year = @yearFilter ");
            sbQuery.Append("    AND uSecondary.LastName LIKE @nameFilter ");
            // Result set 1: one row per stored response, with the faculty member's name and both
            // delegates' names; the left joins give NULL names where no delegate is set.
            sbQuery.Append("SELECT ");
            sbQuery.Append("    u.Id AS UserId, u.FirstName, u.LastName, ");
            sbQuery.Append("    r.ResponseId, r.ResponseType, r.ResponseStatus AS Status, r.CvFileName, r.CvStatus, ");
            sbQuery.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            sbQuery.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    @responses r ");
            sbQuery.Append("	INNER JOIN Users u ON r.UserId = u.Id ");
            sbQuery.Append("    LEFT OUTER JOIN Users upd ON u.PrimaryDelegateId = upd.Id ");
            sbQuery.Append("    LEFT OUTER JOIN Users usd ON u.SecondaryDelegateId = usd.Id ");
            // Result set 2: the step at the response's current WorkflowPosition, in that user's
            // workflow of the same type as the response.
            sbQuery.Append("SELECT ");
            sbQuery.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            sbQuery.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            sbQuery.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    @responses r ");
            sbQuery.Append("    INNER JOIN WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            sbQuery.Append("    INNER JOIN Users uStep ON ws.StepUserId = uStep.Id ");
            // Result set 3: the step one position earlier, e.g. a response at position 3 looks up
            // position 2; a response at the first position has no row here.
            sbQuery.Append("SELECT ");
            sbQuery.Append("    wsPrevious.WorkflowUserId, wsPrevious.WorkflowType, ");
            sbQuery.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    @responses r ");            
            sbQuery.Append("    INNER JOIN WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND r.WorkflowPosition - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            // Result set 4: chairs and chiefs whose department, division and subdivision equal one
            // of the admin's assignments exactly. Unlike the first pass, a null on the assignment
            // matches only a null or zero on the user.
            sbQuery.Append("SELECT DISTINCT ");
            sbQuery.Append("    u.* ");
            sbQuery.Append("FROM ");
            sbQuery.Append("    AdministratorAssignments aa ");
            sbQuery.Append("    INNER JOIN Users u ON aa.DepartmentId = u.DepartmentId ");
            sbQuery.Append("        AND ISNULL(aa.DivisionId, 0) = ISNULL(u.PrimaryDivisionId, 0) ");
            sbQuery.Append("        AND ISNULL(aa.SubdivisionId, 0) = ISNULL(u.PrimarySubdivisionId, 0) ");
            sbQuery.Append("WHERE ");
            sbQuery.Append("    aa.UserId = @userId ");
            sbQuery.Append("    AND (u.UserType = 'Department Chair' ");
            sbQuery.Append("        OR u.UserType = 'Division Chief' ");
            sbQuery.Append("        OR u.UserType = 'Subdivision Chief') ");
            
            #endregion Query

            #region Parameters
            
            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = _yearFilter.ToDbInt();
            // Appending % makes this a prefix match, e.g. "Sm" becomes "Sm%"; an empty filter
            // matches every last name.
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";
            
            #endregion

            command.CommandText = sbQuery.ToString();

            DataTable dtUsers = new DataTable();
            DataTable dtCurrentSteps = new DataTable();
            DataTable dtPreviousSteps = new DataTable();
            DataTable dtSupervisors = new DataTable();

            // DataTable.Load reads one result set, advances the reader to the next one and closes
            // it after the last. The tables must therefore be loaded in the same order as the
            // SELECTs above, and the IsClosed checks stop loading once the sets run out.
            using (SqlDataReader Reader = command.ExecuteReader())
            {
                if (!Reader.IsClosed) dtUsers.Load(Reader);
                if (!Reader.IsClosed) dtCurrentSteps.Load(Reader);
                if (!Reader.IsClosed) dtPreviousSteps.Load(Reader);
                if (!Reader.IsClosed) dtSupervisors.Load(Reader);
                Reader.Close();
            }

            List<DelegateQueueItem> results = new List<DelegateQueueItem>();
            string level;
            foreach (DataRow userRow in dtUsers.Rows)
            {
                DelegateQueueItem item = new DelegateQueueItem();
                item.UserId = userRow["UserId"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(userRow["FirstName"].ToString(), userRow["LastName"].ToString());
                item.PrimaryDelegateDisplayName = User.ParseDisplayName(userRow["PrimaryDelegateFirstName"].ToString(),
                    userRow["PrimaryDelegateLastName"].ToString());
                item.SecondaryDelegateDisplayName = User.ParseDisplayName(userRow["SecondaryDelegateFirstName"].ToString(),
                    userRow["SecondaryDelegateLastName"].ToString());
                item.ResponseId = userRow["ResponseId"].ToNullableInt();
                item.ResponseType = userRow["ResponseType"].ToString();
                item.Status = userRow["Status"].ToString();
                item.CvFileName = userRow["CvFileName"].ToString();
                item.CvStatus = userRow["CvStatus"].ToEnum<CvStatus>(default(CvStatus));
                // Steps are matched by user and response type, not by response id, and the first
                // matching row is used.
                DataRow currentStep = dtCurrentSteps.AsEnumerable().FirstOrDefault(x =>
                        x["WorkflowUserId"].ToNullableInt() == item.UserId
                        && x["WorkflowType"].ToString() == item.ResponseType
                    );
                DataRow previousStep = dtPreviousSteps.AsEnumerable().FirstOrDefault(x =>
                        x["WorkflowUserId"].ToNullableInt() == item.UserId
                        && x["WorkflowType"].ToString() == item.ResponseType
                    );
                // Permissions
                //  All primary and secondary evaluations the current user is an administrator on should be viewable
                item.CanView = true;
                // Without a current step the item stays visible but cannot be moved, and Level is
                // left unset.
                if (currentStep == null)
                {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                }
                else
                {
                    //  Only the primary and secondary evaluations currently in the administrative user's department should be
                    //  editable and forwardable
                    level = (currentStep["StepUserId"].ToNullableInt() == userRow["UserId"].ToNullableInt()) ? "User"
                        : currentStep["StepUserType"].ToString();
                    string userName = User.ParseDisplayName(currentStep["StepUserFirstName"].ToString(),
                            currentStep["StepUserLastName"].ToString());
                    // Level shows "User" when the current step belongs to the faculty member,
                    // otherwise the step user's type, followed by the step user's display name,
                    // e.g. "Division Chief - " and that name.
                    item.Level = string.Format("{0} - {1}", level, userName);
                    // Recall is allowed only when the user at the previous step is one of the
                    // chairs or chiefs from result set 4; otherwise CanRecall keeps its default.
                    if (previousStep != null)
                    {
                        DataRow supervisor = dtSupervisors.AsEnumerable().FirstOrDefault(x => x["Id"].ToNullableInt() == previousStep["PreviousStepUserId"].ToNullableInt());
                        if (supervisor != null)
                        {
                            item.CanRecall = true;
                        }
                    }
                    // Forward and back moves are allowed only while the current step user is one
                    // of those chairs or chiefs.
                    DataRow facultyAdmin = dtSupervisors.AsEnumerable().FirstOrDefault(x => x["Id"].ToNullableInt() == currentStep["StepUserId"].ToNullableInt());
                    if (facultyAdmin != null)
                    {
                        item.CanMoveToNext = true;
                        item.CanMoveToPrevious = true;
                    }
                }                
                // All keeps every item; any other filter value keeps only items with
                // CanMoveToNext, so items that cannot move and items without a current step drop
                // out.
                if (_showFilter == QueueShowFilter.All)
                {
                    results.Add(item);
                }
                else
                {
                    if (item.CanMoveToNext)
                    {
                        results.Add(item);
                    }
                }                
            }
            return results;
        }
    }
}
