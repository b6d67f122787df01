/*
 * Works out what a user may do with a response by running one ResponsePrivilegesForUserEntityQuery
 * through QueryRunner and returning its single result as is.
 */
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Plugins.Partners.Queries;

namespace SelfEvaluation.Plugins.Partners
{
    internal class PrivilegeManager : IPrivilegeManager
    {
        #region IPrivilegeManager Members
        public ResponsePrivileges GetUserPrivilegesForResponse(User user, Response response)
        {
            ResponsePrivileges myPrivileges = QueryRunner.GetOne<ResponsePrivileges>(new ResponsePrivilegesForUserEntityQuery(user, response));
            return myPrivileges;
        }
        #endregion
    }
}
