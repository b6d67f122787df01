using System.Data.SqlClient;
using System.Text;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Plugins.Partners.Queries
{
	/// <summary>
	/// Retrieves a list of privileges provided to a given user for a given response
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

		/// <summary>
		/// View is granted first, based on role. Action privileges from the current workflow step
		/// are added only when View was granted; without View the set stays empty.
		/// </summary>
		public ResponsePrivileges Execute(SqlCommand command)
		{
			// Initialize
			ResponsePrivileges privileges = new ResponsePrivileges();

			if (_user.UserType == "System Administrator")
			{
				// If the user is an administrator they automatically have view privileges
				// they are also allowed to reopen evaluations

				// Check to see if the evaluation is locked, if so give access to reopen

				StringBuilder builder = new StringBuilder();
				builder.Append("SELECT ");
				builder.Append("    r.Status ");
				builder.Append("FROM ");
				builder.Append("    [partners].Responses r ");
				builder.Append("WHERE ");
				builder.Append("    r.Id = @responseId ");

				command.Parameters.Add("@responseId", System.Data.SqlDbType.Int).Value = _response.Id;
				command.CommandText = builder.ToString();

				SqlDataReader adminReader = command.ExecuteReader();

				// When no row exists for the response, the else branch applies and the
				// administrator gets View, Assess and Submit.
				if (adminReader.Read() &&
					adminReader["Status"].ToString() == "Completed")
				{
					privileges.Add(ResponsePrivilege.View);
					privileges.Add(ResponsePrivilege.Unlock);
				}
				else
				{
					privileges.Add(ResponsePrivilege.View);
					privileges.Add(ResponsePrivilege.Assess);
					privileges.Add(ResponsePrivilege.Submit);
				}

				adminReader.Close();

			}

			else if (_user.Id == _response.User.Id)
			{
				// If the user is viewing their own response they should have view privileges.
				// Any additional privileges are determined by the evaluation in progress checks
				// which are determined later in this method.
				privileges.Add(ResponsePrivilege.View);
			}
			else
			{
				StringBuilder builder = new StringBuilder();

				// If the user is a faculty administrator, then they have automatic view purview for any response
				// that is in their purview
				if (_user.UserType == "Faculty Administrator")
				{
					builder.Append("SELECT DISTINCT ");
					builder.Append("    'Primary' AS WorkflowType ");
					builder.Append("FROM ");
					builder.Append("    [partners].AdministratorAssignments aa ");
					// Take this opportunity to find out whether the user is an admin for this particular response
					builder.Append("    INNER JOIN [partners].Users u ON aa.DepartmentId = u.DepartmentId ");
					// A null DivisionId or SubdivisionId on the assignment matches any value, and
					// null user columns compare as 0. Any matching row yields 'Primary' and
					// therefore grants View.
					builder.Append("        AND ISNULL(aa.DivisionId, ISNULL(u.PrimaryDivisionId, 0)) = ISNULL(u.PrimaryDivisionId, 0) ");
					builder.Append("        AND ISNULL(aa.SubdivisionId, ISNULL(u.PrimarySubdivisionId, 0)) = ISNULL(u.PrimarySubdivisionId, 0) ");
					builder.Append("WHERE ");
					builder.Append("    u.Id = @ownerId ");
					builder.Append("    AND aa.UserId = @userId ");
				}

				// Normal users should just get all the workflow steps
				else
				{
					builder.Append("SELECT ");
					builder.Append("    ws.WorkflowType ");
					builder.Append("FROM ");
					builder.Append("    [partners].WorkflowSteps ws ");
					builder.Append("WHERE ");
					builder.Append("    ws.WorkflowUserId = @ownerId AND ws.StepUserId = @userId ");
					// Only the first row is read. The ordering puts 'Primary' before 'Secondary',
					// so a primary step takes precedence. A step only in the secondary workflow
					// grants View only for secondary responses.
					builder.Append("ORDER BY ");
					builder.Append("    ws.WorkflowType ");
				}

				command.Parameters.Add("@userId", System.Data.SqlDbType.Int).Value = _user.Id;
				command.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = _response.User.Id;
				command.CommandText = builder.ToString();
				SqlDataReader reader = command.ExecuteReader();

				if (reader.Read() &&
					(reader["WorkflowType"].ToString() == "Primary" || _response.ResponseType == "Secondary"))
				{
					privileges.Add(ResponsePrivilege.View);
				}

				reader.Close();
			}

			// Check to see if the evaluation is in progress
			if (privileges.Has(ResponsePrivilege.View))
			{
				// Find the user that is assigned to the current position
				StringBuilder builder = new StringBuilder();
				builder.Append("SELECT ");
				builder.Append("    ws.StepUserId ");
				builder.Append("FROM ");
				builder.Append("    [partners].WorkflowSteps ws ");
				builder.Append("WHERE ");
				builder.Append("    ws.WorkflowUserId = @ownerId ");
				builder.Append("    AND ws.WorkflowType = @workflowType ");
				builder.Append("    AND ws.Position = @workflowPosition ");

				// Removes the parameters from the earlier query so @ownerId can be added again
				// without a duplicate name.
				command.Parameters.Clear();
				command.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = _response.User.Id;
				command.Parameters.Add("@workflowType", System.Data.SqlDbType.NVarChar, 50).Value = _response.ResponseType;
				command.Parameters.Add("@workflowPosition", System.Data.SqlDbType.Int).Value = _response.WorkflowPosition.ToDbInt();
				command.CommandText = builder.ToString();

				// Earlier readers are closed before this one opens, because a connection without
				// MARS allows only one open reader.
				SqlDataReader reader = command.ExecuteReader();

				if (reader.Read())
				{
					// Get the UserId of the person whose turn in the workflow it is to complete the response
					int? stepToUserId = reader["StepUserId"].ToNullableInt();

					// Allow users to act on responses if
					// * They are the current workflow recipient
					// * They are a faculty administrator acting for an alias who is the current workflow recipient
					if (stepToUserId == _user.Id || _user.UserType == "Faculty Administrator" && _user.Aliases.Exists(x => x.Id == stepToUserId))
					{
						// When the owner, or a faculty administrator acting for the owner as an
						// alias, holds the step, they may edit and submit. Reopen is added only
						// while the task is Revise.
						if (_response.User.Id == _user.Id || (_user.UserType == "Faculty Administrator" && _user.Aliases.Exists(x => x.Id == _response.User.Id)))
						{
							if (_response.WorkflowTask == "Revise")
							{
								privileges.Add(ResponsePrivilege.Reopen);
							}

							privileges.Add(ResponsePrivilege.Edit);
							privileges.Add(ResponsePrivilege.Submit);
						}
						else
						{
							privileges.Add(ResponsePrivilege.Reopen);
							privileges.Add(ResponsePrivilege.Reject);
							privileges.Add(ResponsePrivilege.Approve);
							privileges.Add(ResponsePrivilege.Certify);
							privileges.Add(ResponsePrivilege.Print);
							privileges.Add(ResponsePrivilege.Revise);

							privileges.Add(ResponsePrivilege.Submit);
							privileges.Add(ResponsePrivilege.Assess);
						}
					}
					else
					{
						// When it is not this user's turn, the owner side may reopen or reject;
						// other viewers may also print.
						if (_response.User.Id == _user.Id || (_user.UserType == "Faculty Administrator" && _user.Aliases.Exists(x => x.Id == _response.User.Id)))
						{
							privileges.Add(ResponsePrivilege.Reopen);
							privileges.Add(ResponsePrivilege.Reject);
						}
						else
						{
							privileges.Add(ResponsePrivilege.Reopen);
							privileges.Add(ResponsePrivilege.Reject);
							privileges.Add(ResponsePrivilege.Print);
						}
					}
				}
				else if (_response.Status == "Completed")
				{
					// When there is no step at the current position and the status is Completed,
					// the same privileges apply as when it is someone else's turn.
					if (_response.User.Id == _user.Id || (_user.UserType == "Faculty Administrator" && _user.Aliases.Exists(x => x.Id == _response.User.Id)))
					{
						privileges.Add(ResponsePrivilege.Reopen);
						privileges.Add(ResponsePrivilege.Reject);
					}
					else
					{
						privileges.Add(ResponsePrivilege.Reopen);
						privileges.Add(ResponsePrivilege.Reject);
						privileges.Add(ResponsePrivilege.Print);
					}
				}

				// This is reached only with View granted, so an owner, any faculty administrator
				// or a system administrator who can view also gets the portfolio.
				if (_response.User.Id == _user.Id || _user.UserType == "Faculty Administrator" || _user.UserType == "System Administrator")
				{
					privileges.Add(ResponsePrivilege.PublicPortfolio);
				}

				// Open to Faculty Administrator verification
				if (_user.UserType == "Faculty Administrator" && _user.HasFacultyAdministratorPurview(_response.User))
				{
					// Check to see if the evaluation is locked, if so give access to reopen
					if (_response.Status == "Completed")
					{
						// Faculty administrators with purview follow the system administrator
						// rules: Unlock when Completed, otherwise Assess and Submit.
						privileges.Add(ResponsePrivilege.View);
						privileges.Add(ResponsePrivilege.Unlock);
					}
					else
					{
						privileges.Add(ResponsePrivilege.View);
						privileges.Add(ResponsePrivilege.Assess);
						privileges.Add(ResponsePrivilege.Submit);
					}
				}

				reader.Close();
			}

			return privileges;
		}
	}
}
