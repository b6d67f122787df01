/*
 * Picks the page a given user starts on.
 */
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins
{
    public interface INavigationPlugin
    {
        string GetStartPage(User user);
    }
}
