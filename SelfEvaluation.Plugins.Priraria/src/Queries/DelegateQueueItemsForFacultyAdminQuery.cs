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
    /// Executes a query to return all the DelegateQueueItems for any users that can be managed and validated by the given 
    /// faculty administrator user
    /// </summary>
    public class DelegateQueueItemsForFacultyAdminQuery : IMultipleItemQuery<DelegateQueueItem>
    {
        private User _user = null;
        private QueueShowFilter _showFilter = QueueShowFilter.Received;
        private int? _yearFilter = null;
        private string _nameFilter = string.Empty;

        public DelegateQueueItemsForFacultyAdminQuery(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter)
        {
            _user = user;
            _showFilter = showFilter;
            _yearFilter = yearFilter;
            _nameFilter = nameFilter;
        }

        /// <summary>
        /// Execute the query to retrieve the list for the given database connection/session and within the "Self Evaluation" scope
        /// of persistance.
        /// </summary>
        public List<DelegateQueueItem> Execute(SqlCommand command)
        {
            StringBuilder query = new StringBuilder();
            // The batch returns four result sets in a fixed order: responses, current steps,
            // previous steps and chiefs. The loads below depend on that order.
            query.Append("DECLARE @responses TABLE ( ");
            query.Append("    ResponseId INT, ");
            query.Append("    ResponseType NVARCHAR(50), ");
            query.Append("    ResponseStatus NVARCHAR(50), ");
            query.Append("    CvFileName NVARCHAR(255), ");
            query.Append("    CvStatus NVARCHAR(10), ");
            query.Append("    WorkflowPosition INT, ");
            query.Append("    UserId INT ");
            query.Append(") ");
            query.Append("INSERT INTO ");
            query.Append("	@responses ");
            query.Append("SELECT DISTINCT ");
            query.Append("	r.Id, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, r.WorkflowPosition, uPrimary.Id ");
            query.Append("FROM ");
            query.Append("    [priraria].AdministratorAssignments aa ");
            query.Append("    INNER JOIN [priraria].Users uPrimary ON aa.DepartmentId = uPrimary.DepartmentId ");
            // A null division or subdivision on the assignment matches any user, including users
            // without one. A set value must equal the user's value, and a missing user value
            // compares as 0.
            query.Append("        AND ISNULL(aa.DivisionId, ISNULL(uPrimary.PrimaryDivisionId, 0)) = ISNULL(uPrimary.PrimaryDivisionId, 0) ");
            query.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(uPrimary.PrimarySubdivisionId, 0)) = ISNULL(uPrimary.PrimarySubdivisionId, 0) ");
            // The primary pass takes every response type of the user. The second pass below takes
            // only 'Secondary' responses and matches through the secondary division fields.
            query.Append("    INNER JOIN [priraria].Responses r ON uPrimary.Id = r.UserId ");
            query.Append("	INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            query.Append("WHERE ");
            query.Append("	aa.UserId = @userId ");
            query.Append("    AND e.Year = @yearFilter ");
            // The name filter is a prefix match on last name, because "%" is appended to it. Users
            // with a NULL last name never match.
            query.Append("    AND uPrimary.LastName LIKE @nameFilter ");
            query.Append("INSERT INTO ");
            query.Append("	@responses ");
            query.Append("SELECT DISTINCT ");
            query.Append("	r.Id, r.ResponseType, r.Status, r.CvFileName, r.CvStatus, r.WorkflowPosition, uSecondary.Id ");
            query.Append("FROM ");
            query.Append("    [priraria].AdministratorAssignments aa ");
            query.Append("    INNER JOIN [priraria].Users uSecondary ON aa.DepartmentId = uSecondary.DepartmentId ");
            query.Append("        AND ISNULL(aa.DivisionId, ISNULL(uSecondary.SecondaryDivisionId, 0)) = ISNULL(uSecondary.SecondaryDivisionId, 0) ");
            query.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(uSecondary.SecondarySubdivisionId, 0)) = ISNULL(uSecondary.SecondarySubdivisionId, 0) ");
            query.Append("    INNER JOIN [priraria].Responses r ON uSecondary.Id = r.UserId AND r.ResponseType = 'Secondary' ");
            query.Append("	INNER JOIN [priraria].Evaluations e ON r.EvaluationId = e.Id ");
            query.Append("WHERE ");
            // This skips responses already added by the primary pass, so a response reachable
            // through both division sets appears only once.
            query.Append("    NOT EXISTS (SELECT * FROM @responses WHERE ResponseId = r.Id) ");
            query.Append("	AND aa.UserId = @userId ");
            query.Append("    AND e.Year = @yearFilter ");
            query.Append("    AND uSecondary.LastName LIKE @nameFilter ");
            query.Append("SELECT ");
            query.Append("    u.Id AS UserId, u.FirstName, u.LastName, ");
            query.Append("    r.ResponseId, r.ResponseType, r.ResponseStatus AS Status, r.CvFileName, r.CvStatus, ");
            query.Append("    upd.FirstName AS PrimaryDelegateFirstName, upd.LastName AS PrimaryDelegateLastName, ");
            query.Append("    usd.FirstName AS SecondaryDelegateFirstName, usd.LastName AS SecondaryDelegateLastName ");
            query.Append("FROM ");
            query.Append("    @responses r ");
            query.Append("	INNER JOIN [priraria].Users u ON r.UserId = u.Id ");
            query.Append("    LEFT OUTER JOIN [priraria].Users upd ON u.PrimaryDelegateId = upd.Id ");
            query.Append("    LEFT OUTER JOIN [priraria].Users usd ON u.SecondaryDelegateId = usd.Id ");
            query.Append("SELECT ");
            query.Append("    ws.WorkflowUserId, ws.WorkflowType, ");
            query.Append("    uStep.FirstName AS StepUserFirstName, uStep.LastName AS StepUserLastName, ");
            query.Append("    uStep.Id AS StepUserId, uStep.UserType AS StepUserType ");
            query.Append("FROM ");
            query.Append("    @responses r ");
            // Only the step at the response's current position and of the same type as the
            // response is returned. This is why the lookup below can match on user and type alone.
            query.Append("    INNER JOIN [priraria].WorkflowSteps ws ON r.UserId = ws.WorkflowUserId AND r.WorkflowPosition = ws.Position AND r.ResponseType = ws.WorkflowType ");
            query.Append("    INNER JOIN [priraria].Users uStep ON ws.StepUserId = uStep.Id ");
            query.Append("SELECT ");
            query.Append("    wsPrevious.WorkflowUserId, wsPrevious.WorkflowType, ");
            query.Append("    wsPrevious.StepUserId AS PreviousStepUserId ");
            query.Append("FROM ");
            query.Append("    @responses r ");
            // A response at position 1 only gets a previous step if a step with position 0 exists.
            query.Append("    INNER JOIN [priraria].WorkflowSteps wsPrevious ON r.UserId = wsPrevious.WorkflowUserId AND r.WorkflowPosition - 1 = wsPrevious.Position AND r.ResponseType = wsPrevious.WorkflowType ");
            query.Append("SELECT DISTINCT ");
            query.Append("    u.* ");
            query.Append("FROM ");
            query.Append("    [priraria].AdministratorAssignments aa ");
            query.Append("    INNER JOIN [priraria].Users u ON aa.DepartmentId = u.DepartmentId ");
            // Unlike the earlier passes, a null assignment division here only matches users whose
            // own division is also null. Only chair or chief user types are returned.
            query.Append("        AND ISNULL(aa.DivisionId, 0) = ISNULL(u.PrimaryDivisionId, 0) ");
            query.Append("        AND ISNULL(aa.SubdivisionId, 0) = ISNULL(u.PrimarySubdivisionId, 0) ");
            query.Append("WHERE ");
            query.Append("    aa.UserId = @userId ");
            query.Append("    AND (u.UserType = 'Department Chair' ");
            query.Append("        OR u.UserType = 'Division Chief' ");
            query.Append("        OR u.UserType = 'Subdivision Chief') ");

            command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
            command.Parameters.Add("@yearFilter", SqlDbType.Int).Value = _yearFilter.ToDbInt();
            // The column is declared as 50 characters, so longer values are cut to that size. A
            // null filter becomes "%" and matches every non-null last name. Any % or _ inside the
            // filter acts as a LIKE wildcard.
            command.Parameters.Add("@nameFilter", SqlDbType.VarChar, 50).Value = _nameFilter + "%";

            command.CommandText = query.ToString();

            DataTable responses = new DataTable();
            DataTable workflows = new DataTable();
            DataTable previousWorkflows = new DataTable();
            DataTable chiefDelegates = new DataTable();

            // Execute the query
            using (SqlDataReader r = command.ExecuteReader())
            {
                // DataTable.Load moves the reader to the next result set and closes it after the
                // last one. The IsClosed checks stop a load from running on a reader that is
                // already closed when fewer sets come back.
                if (r.IsClosed == false)
                    responses.Load(r);
                if (r.IsClosed == false)
                    workflows.Load(r);
                if (r.IsClosed == false)
                    previousWorkflows.Load(r);
                if (r.IsClosed == false)
                    chiefDelegates.Load(r);
                r.Close();
            }

            // Build our DelegateQueueItem's from each of the response records
            List<DelegateQueueItem> items = new List<DelegateQueueItem>();
            // One item is built per response, so a user with a primary and a secondary response
            // appears twice.
            foreach (var row in responses.Rows)
            {
                // Create a new instance of an item record for the current user
                DelegateQueueItem item = new DelegateQueueItem();

                // Build our basic object from the raw response user values
                item.UserId = ((DataRow)row)["UserId"].ToNullableInt();
                item.UserDisplayName = User.ParseDisplayName(((DataRow)row)["FirstName"].ToString(), ((DataRow)row)["LastName"].ToString());
                // The delegate joins are outer joins, so missing delegates come back as DBNull.
                // DBNull converts to an empty string here.
                item.PrimaryDelegateDisplayName = User.ParseDisplayName(((DataRow)row)["PrimaryDelegateFirstName"].ToString(), ((DataRow)row)["PrimaryDelegateLastName"].ToString());
                item.SecondaryDelegateDisplayName = User.ParseDisplayName(((DataRow)row)["SecondaryDelegateFirstName"].ToString(), ((DataRow)row)["SecondaryDelegateLastName"].ToString());
                item.ResponseId = ((DataRow)row)["ResponseId"].ToNullableInt();
                item.ResponseType = ((DataRow)row)["ResponseType"].ToString();
                item.Status = ((DataRow)row)["Status"].ToString();
                item.CvFileName = ((DataRow)row)["CvFileName"].ToString();
                item.CvStatus = ((DataRow)row)["CvStatus"].ToEnum<CvStatus>(CvStatus.NA);

                // Based on the position of the response, find the current corresponding workflow step
                var currentStep = workflows.AsEnumerable().FirstOrDefault(x =>
                    x["WorkflowUserId"].ToNullableInt() == item.UserId &&
                    x["WorkflowType"].ToString() == item.ResponseType);

                // Every returned response is viewable. Only the move and recall flags depend on
                // the workflow.
                item.CanView = true;

                // If the current workflow can't be located, then this response is not in the flow
                if (null == currentStep)
                {
                    item.CanMoveToNext = false;
                    item.CanMoveToPrevious = false;
                }
                else
                {
                    // Based on the workflow location, we can determine the user at this step
                    string userType = currentStep["StepUserId"].ToNullableInt() == ((DataRow)row)["UserId"].ToNullableInt() ?
                        "User" : currentStep["StepUserType"].ToString();
                    string userName = User.ParseDisplayName(currentStep["StepUserFirstName"].ToString(), currentStep["StepUserLastName"].ToString());
                    item.Level = string.Format("{0} - {1}", userType, userName);

                    // Attempt to locate the previous workflow step
                    var previousStep = previousWorkflows.AsEnumerable().FirstOrDefault(x =>
                        x["WorkflowUserId"].ToNullableInt() == item.UserId &&
                        x["WorkflowType"].ToString() == item.ResponseType);

                    // If the previous step was found and its user is one of the chiefs managed by this administrator,
                    // the current step is not the first step, so the "Recall" feature should be available.
                    if (previousStep != null)
                    {
                        // Recall is offered only when the user at the previous step is one of the
                        // chiefs under this administrator's assignment.
                        var chiefDelegate = chiefDelegates.AsEnumerable().FirstOrDefault(x => x["Id"].ToNullableInt() == previousStep["PreviousStepUserId"].ToNullableInt());
                        if (chiefDelegate != null)
                        {
                            item.CanRecall = true;
                        }
                    }

                    // Last, we check if the user at the current step is one of the chiefs managed by this administrator
                    var currentStepUser = chiefDelegates.AsEnumerable().FirstOrDefault(x => x["Id"].ToNullableInt() == currentStep["StepUserId"].ToNullableInt());
                    // Moving is allowed only when the current step sits with one of those chiefs.
                    // Otherwise the flags are left as the item has them.
                    if (currentStepUser != null)
                    {
                        // If so, the current user can both move to the next step, as well as to the previous step
                        item.CanMoveToNext = true;
                        item.CanMoveToPrevious = true;
                    }
                }

                // Show all items, or only the items that require review (received)
                if (_showFilter == QueueShowFilter.All)
                {
                    items.Add(item);
                }
                else
                {
                    // We only want to add the item to the list if the user has the ability to proceed on
                    // this response. Otherwise it is only viewable.
                    if (item.CanMoveToNext)
                    {
                        items.Add(item);
                    }
                }
            }

            return items;
        }
    }
}
