using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Queries
{
    /// <summary>
    /// Decides what a user may do with one response. The first phase grants view through role or
    /// workflow membership. Only a viewer then gets the privileges that depend on the response's
    /// current step.
    /// </summary>
    public class ResponsePrivilegesForUserEntityQuery : ISingleItemQuery<ResponsePrivileges>
    {
        private User _user = null;
        private Response _response = null;

        public ResponsePrivilegesForUserEntityQuery(User user, Response response)
        {
            _user = user;
            _response = response;
        }

        public ResponsePrivileges Execute(SqlCommand command)
        {
            // get primary privileges based on whether or not the current user is in the workflow
            ResponsePrivileges privileges = new ResponsePrivileges();

            // In the first phase these checks are exclusive. A system administrator who also owns
            // the response gets only this set before the step checks below.
            if (_user.UserType == "System Administrator")
            {
                privileges.Add(ResponsePrivilege.CanView);
                privileges.Add(ResponsePrivilege.CanPrint);
            }
            else if (_user.UserType == "Central Office")
            {
                privileges.Add(ResponsePrivilege.CanView);
                // Central Office gets All on top of CanView and still passes through the step
                // checks below.
                privileges.Add(ResponsePrivilege.All);
            }
            else if (_user.Id == _response.User.Id)
            {
                privileges.Add(ResponsePrivilege.CanView);
            }
            else
            {
                StringBuilder sbSql = new StringBuilder();
                // FA check - check organizational responsibilities to see if this is in their scope
                if (_user.UserType == "Faculty Administrator")
                {
                    // check if this user is a department chair, division chief, subdivision chief
                    sbSql.Append("SELECT DISTINCT ");
                    sbSql.Append("    ws.WorkflowType ");
                    sbSql.Append("FROM ");
                    sbSql.Append("    AdministratorAssignments aa ");
                    sbSql.Append("    INNER JOIN Users fau ON aa.UserId = fau.Id ");
                    sbSql.Append("    INNER JOIN Users u ON aa.DepartmentId = u.DepartmentId ");
                    // ISNULL(..., 0) makes a null level match only a null level. An assignment
                    // with no division therefore covers only users with no primary division, not
                    // everyone in the department.
                    sbSql.Append("        AND ISNULL(aa.DivisionId, 0) = ISNULL(u.PrimaryDivisionId, 0) ");
                    sbSql.Append("        AND ISNULL(aa.SubdivisionId, 0) = ISNULL(u.PrimarySubdivisionId, 0) ");
                    sbSql.Append("    INNER JOIN WorkflowSteps ws ON ws.StepUserId = u.Id ");
                    sbSql.Append("WHERE ");
                    // The matched chair or chief must be a step in the response owner's workflow.
                    // WorkflowType tells whether that step is Primary or Secondary.
                    sbSql.Append("    ws.WorkflowUserId = @ownerId ");
                    sbSql.Append("    AND aa.UserId = @userId ");
                    sbSql.Append("    AND (u.UserType = 'Department Chair' ");
                    sbSql.Append("        OR u.UserType = 'Division Chief' ");
                    sbSql.Append("        OR u.UserType = 'Subdivision Chief' ");
                    sbSql.Append("        OR (fau.CanAssumeDelegateRole = 1 AND u.CanBeLinkedUser = 1))");  // also include people like chief of staffs who can get the delegate role
                    sbSql.Append("ORDER BY ");
                    sbSql.Append("    ws.WorkflowType ");
                }
                else
                {
                    // this user is not a faculty administrator, check to look at if this user is anywhere in the workflow for this response
                    sbSql.Append("SELECT ");
                    sbSql.Append("    ws.WorkflowType ");
                    sbSql.Append("FROM ");
                    sbSql.Append("    WorkflowSteps ws ");
                    sbSql.Append("WHERE ");
                    sbSql.Append("    ws.WorkflowUserId = @ownerId AND ws.StepUserId = @userId ");
                    sbSql.Append("ORDER BY ");
                    sbSql.Append("    ws.WorkflowType ");
                }

                // Both queries use @userId and @ownerId, so the parameters are added once, after
                // either SQL is chosen.
                command.Parameters.Add("@userId", SqlDbType.Int).Value = _user.Id;
                command.Parameters.Add("@ownerId", SqlDbType.Int).Value = _response.User.Id;
                command.CommandText = sbSql.ToString();
                SqlDataReader reader = command.ExecuteReader();

                // Only the first row is read. Ordering by WorkflowType puts 'Primary' before
                // 'Secondary', so a user with any Primary step is judged on that step. A user with
                // only Secondary steps can view only when the response itself is Secondary. No
                // rows means no view.
                if (reader.Read() && (reader["WorkflowType"].ToString() == "Primary" || _response.ResponseType == "Secondary")) // give read only if they are up the line from the person or if the response is in secondary mode
                {
                    privileges.Add(ResponsePrivilege.CanView);
                }

                // This reader has to be closed before the command runs the step query below.
                reader.Close();
            }

            // don't do a full else so that sys admins, CO, and the owner of the response all get full read privileges when viewing this result
            if (privileges.Has(ResponsePrivilege.CanView))
            {
                // Finds who holds the step the response is at now, matched by owner, workflow type
                // and position.
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("SELECT ");
                sbSql.Append("    ws.StepUserId ");
                sbSql.Append("FROM ");
                sbSql.Append("    WorkflowSteps ws ");
                sbSql.Append("WHERE ");
                sbSql.Append("    ws.WorkflowUserId = @ownerId ");
                sbSql.Append("    AND ws.WorkflowType = @workflowType ");
                sbSql.Append("    AND ws.Position = @workflowPosition ");

                // clear existing command parameters
                command.Parameters.Clear();
                // Without the Clear above, @ownerId from the first query would be added a second
                // time.
                command.Parameters.Add("@ownerId", SqlDbType.Int).Value = _response.User.Id;
                command.Parameters.Add("@workflowType", SqlDbType.NVarChar, 50).Value = _response.ResponseType;
                command.Parameters.Add("@workflowPosition", SqlDbType.Int).Value = _response.WorkflowPosition.ToDbInt();
                command.CommandText = sbSql.ToString();
                SqlDataReader reader = command.ExecuteReader();

                // check whether this user is the one that the response is currently assigned to. if so, they can edit the response
                if (reader.Read())
                {
                    // A null StepUserId never equals a user id or an alias id, so a step with no
                    // user falls through to the read-only branch.
                    Nullable<int> stepToUserId = reader["StepUserId"].ToNullableInt();

                    // check if this use is the person to do the next action, faculty admins get some leeway since they can act on behalf of faculty
                    if (stepToUserId == _user.Id
                        || (_user.UserType == "Faculty Administrator" && _user.Aliases.Exists(x => x.Id == stepToUserId)))
                    {
                        // if this user is the response owner, they can not approve/deny/route responses
                        // right now, you can not be a primary owner and an faculty secondary (because of the div,subdiv mapping thing)
                        if (_response.User.Id == _user.Id 
                            || (_user.UserType == "Faculty Administrator" && _user.Aliases.Exists(x => x.Id == _response.User.Id)))
                        {
                            if (_response.WorkflowTask == "Revise")
                            {
                                // response is in the middle of being revised, earlier steps become visible
                                privileges.Add(ResponsePrivilege.CanViewIndexed);
                            }

                            // viewing a response that this person is in action of
                            privileges.Add(ResponsePrivilege.CanEdit);
                            privileges.Add(ResponsePrivilege.CanPrint);
                            privileges.Add(ResponsePrivilege.CanBreakOrIgnoreStep);
                        }
                        else
                        {
                            // someone else's response is at this user's step, they can approve/deny/route it
                            privileges.Add(ResponsePrivilege.CanViewIndexed);
                            privileges.Add(ResponsePrivilege.CanPrintIndexed);

                            privileges.Add(ResponsePrivilege.CanApprove);
                            privileges.Add(ResponsePrivilege.CanApproveIndexed);
                            privileges.Add(ResponsePrivilege.CanDenyIndexed);
                            privileges.Add(ResponsePrivilege.CanDeny);
                            privileges.Add(ResponsePrivilege.CanRouteIndexed);
                            privileges.Add(ResponsePrivilege.CanRoute);
                            privileges.Add(ResponsePrivilege.CanAssignMeetingIndexed);
                            privileges.Add(ResponsePrivilege.CanAssignMeeting);
                            privileges.Add(ResponsePrivilege.CanPrint);
                            privileges.Add(ResponsePrivilege.CanReopen);

                            // Among step holders, only the one at position 2 gets
                            // CanBreakOrIgnoreStep here. Faculty administrators also get it from
                            // the check further down.
                            if (_response.WorkflowPosition == 2)
                            {
                                privileges.Add(ResponsePrivilege.CanBreakOrIgnoreStep);
                            }
                        }
                    }
                    else
                    {
                        // viewing a response that is taking place someone else who is higher up the chain
                        // you can not approve/deny/route your own responses
                        if (_response.User.Id == _user.Id
                            || (_user.UserType == "Faculty Administrator" && _user.Aliases.Exists(x => x.Id == _response.User.Id)))
                        {
                            privileges.Add(ResponsePrivilege.CanViewIndexed);
                        }
                        else
                        {
                            privileges.Add(ResponsePrivilege.CanViewIndexed);
                            privileges.Add(ResponsePrivilege.CanPrintIndexed);
                            privileges.Add(ResponsePrivilege.CanDenyIndexed);
                            privileges.Add(ResponsePrivilege.CanRouteIndexed);
                            privileges.Add(ResponsePrivilege.CanAssignMeetingIndexed);
                        }
                    }
                }
                else
                {
                    // With no current step row, only a Completed response grants indexed
                    // privileges. Any other status adds nothing here.
                    if (_response.Status == "Completed")
                    {
                        // can not approve/deny/route your own responses
                        if (_response.User.Id == _user.Id
                            || (_user.UserType == "Faculty Administrator" && _user.Aliases.Exists(x => x.Id == _response.User.Id)))
                        {
                            privileges.Add(ResponsePrivilege.CanViewIndexed);
                        }
                        else
                        {
                            privileges.Add(ResponsePrivilege.CanViewIndexed);
                            privileges.Add(ResponsePrivilege.CanPrintIndexed);
                            privileges.Add(ResponsePrivilege.CanDenyIndexed);
                            privileges.Add(ResponsePrivilege.CanRouteIndexed);
                            privileges.Add(ResponsePrivilege.CanAssignMeetingIndexed);
                        }
                    }
                }

                // the owner and faculty administrators may break or ignore a step
                if (_response.User.Id == _user.Id || _user.UserType == "Faculty Administrator")
                {
                    // Granted to the owner and to every faculty administrator, whatever step the
                    // response is at.
                    privileges.Add(ResponsePrivilege.CanBreakOrIgnoreStep);
                }

                // if this person being looked at is someone else's and you are at a secondary position, provide an option to map them to primary
                if (_response.User.Id != _user.Id)
                {
                    // Every viewer other than the owner gets this privilege.
                    privileges.Add(ResponsePrivilege.CanMapToPrimary);
                }

                reader.Close();
            }

            return privileges;
        }
    }
}
