/*
 * Signs the user out by clearing the login and alter-ego session entries. It also signs out of the
 * cookie and OpenID Connect schemes when authenticated, then redirects to the login page.
 */
using System;
using System.Web;

namespace SelfEvaluation
{
    public class Logout : System.Web.UI.Page
    {
        protected override void OnInit(EventArgs e)
        {
            Session.Remove("UserLogin");
            Session.Remove("AlterEgoLogin");
            if (User.Identity.IsAuthenticated)
                new HttpContextWrapper(Context).GetOwinContext().Authentication.SignOut("Cookies", "OpenIdConnect"); // sign out of the okta session
            Response.Redirect("~/Login.aspx");
        }
    }
}
