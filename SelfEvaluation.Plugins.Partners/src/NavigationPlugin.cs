using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins.Partners
{
    /// <summary>
    /// Implementation of navigation plugin specific to Partners system.
    /// </summary>
    public class NavigationPlugin : INavigationPlugin
    {
        /// <summary>
        /// Gets the starting page for the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        public string GetStartPage(User user)
        {
            // Default for every user type not matched below, including Faculty users that cannot
            // be linked.
            string startPage = "~/FacultyProfile.aspx";
            // User types are compared as exact, case-sensitive strings.
            if (user.UserType == "System Administrator" || user.UserType == "Faculty Administrator")
            {
                startPage = "~/Admin/Home.aspx";
            }
            else if (
                    user.UserType == "Department Chair"
                    || user.UserType == "Division Chief"
                    || user.UserType == "Subdivision Chief")
            {
                startPage = "~/DelegateQueue.aspx";
            }
            else if (user.UserType == "Faculty" && user.CanBeLinkedUser)
            {
                // Faculty go to the delegate queue only when they can be linked users.
                startPage = "~/DelegateQueue.aspx";
            }
            return startPage;
        }
    }
}
