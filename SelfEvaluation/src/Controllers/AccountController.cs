/*
 * Handles sign-in and sign-out through OWIN OpenID Connect authentication. Login challenges an
 * unauthenticated request. For a signed-in user it asks the authentication plugin whether the
 * session user's configuration is valid, then redirects to the navigation plugin's start page or
 * to an error page. Logout removes the ImpersonatedLogin and AlterEgoLogin session entries and
 * signs out of both the cookie and OpenID Connect schemes.
 */
using NHibernate;
using NHibernate.Transform;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace SelfEvaluation.Controllers
{
    public class AccountController : Controller
    {
        public ActionResult Login()
        {
            if (HttpContext.User.Identity.IsAuthenticated == false)
            {
                // Challenge only records the request; the 401 result lets the OpenID Connect
                // middleware turn the response into its redirect.
                HttpContext.GetOwinContext().Authentication.Challenge("OpenIdConnect");

                // HTTP 401 result
                return new HttpUnauthorizedResult();
            }
            else
            {
                // Once here, the user is authenticated in Okta

                IAuthenticationPlugin plugin = PluginLoader.GetAuthenticationPlugin();
                INavigationPlugin navPlugin = PluginLoader.GetNavigationPlugin();
                User loginUser = UserSession.Current.LoginUser;

                //for non-local auth configurations, check to see if they have a valid configurtion
                if (plugin.HasValidConfiguration(loginUser) == false)
                {
                    return Redirect("~/Error.aspx?errorKey=userConfigError");
                }

                string redirectUrl = navPlugin.GetStartPage(loginUser);
                return Redirect(redirectUrl);

            }
        }

        [HttpPost]
        public ActionResult Logout()
        {
            // These entries are removed before the authentication check, so they are cleared even
            // when the user is already signed out.
            HttpContext.Session.Remove("ImpersonatedLogin");
            HttpContext.Session.Remove("AlterEgoLogin");

            if (HttpContext.User.Identity.IsAuthenticated)
            {
                //sign out of the okta session
                HttpContext.GetOwinContext().Authentication.SignOut("Cookies", "OpenIdConnect");
            }
            
            return Redirect("~/Login.aspx");
        }

        /// <summary>
        /// Landing point after sign-out, which returns the user to the login page.
        /// </summary>
        public ActionResult PostLogout()
        {
            return Redirect("~/Login.aspx");
        }
    }
}
