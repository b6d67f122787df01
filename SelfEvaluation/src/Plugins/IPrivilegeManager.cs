/*
 * Works out the privileges a user has on one response.
 */
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins
{
    public interface IPrivilegeManager
    {
        ResponsePrivileges GetUserPrivilegesForResponse(User user, Response response);
    }
}
