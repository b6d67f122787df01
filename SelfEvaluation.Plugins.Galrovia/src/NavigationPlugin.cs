/*
 * Chooses the landing page for a signed-in user from their UserType. The checks run in order and
 * the first match wins, so a type listed in two branches would get the earlier page. Any type not
 * matched, including plain Faculty who cannot be linked, falls through to the faculty profile
 * page.
 */
using System.Xml.Serialization;
using System.Web;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins.Galrovia
{
    public class NavigationPlugin : INavigationPlugin
    {
        public string GetStartPage(User user)
        {
            string startPage = "~/FacultyProfile.aspx";

            if (user.UserType == "System Administrator" || user.UserType == "Faculty Administrator")
            {
                startPage = @"~/Admin/Home.aspx";
            }
            else if(user.UserType == "Central Office")
            {
                startPage = "~/SystemQueue.aspx";
            }
            else if (user.UserType == "Department Chair" || user.UserType == "Division Chief" || user.UserType == "Subdivision Chief")
            {
                startPage = "~/DelegateQueue.aspx";
            } 
            else if (user.UserType == "Faculty" && user.CanBeLinkedUser) 
            {
                startPage = "~/DelegateQueue.aspx";
            }

            return startPage;
        }
    }
}
