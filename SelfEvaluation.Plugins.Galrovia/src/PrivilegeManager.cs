using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Plugins.Galrovia.Queries;

namespace SelfEvaluation.Plugins.Galrovia
{
	internal class PrivilegeManager :
		IPrivilegeManager
	{
		/// <summary>
		/// Gets the user's privileges for a given 'Response' object.
		/// </summary>
		/// <param name="user">The user to get privileges for.</param>
		/// <param name="response">The response to get privileges for.</param>
		/// <returns>The 'ResponsePrivileges' object representing the user's privileges.</returns>
		public ResponsePrivileges GetUserPrivilegesForResponse(User user, Response response)
		{
			// Privileges come only from the query for this user and response pair; nothing is
			// cached here, so every call runs it again.
			ResponsePrivileges userPrivileges = QueryRunner.GetOne<ResponsePrivileges>(new ResponsePrivilegesForUserEntityQuery(user, response));

			return userPrivileges;
		}
	}
}
