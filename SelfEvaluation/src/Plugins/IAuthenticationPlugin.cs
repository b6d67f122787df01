/*
 * Checks the sign-in state, a login and password, and a user's configuration.
 */
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins
{
    public interface IAuthenticationPlugin
    {
        bool IsAuthenticated();
        bool IsValidUser(string login, string password);
        bool HasValidConfiguration(User user);
    }
}
