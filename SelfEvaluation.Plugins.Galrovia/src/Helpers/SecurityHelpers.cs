/*
 * Keeps login state in the ASP.NET session under the keys "CurrentUsername" and "CurrentUserId".
 * It loads the logged-in User through an NHibernate session taken from the current request's
 * Items. It also checks credentials against a WSE 3 authentication service. LoginUser stores only
 * the id, and GetLoggedInUser turns that id into an entity once per request.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using Microsoft.Web.Services3.Design;
using NHibernate;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Plugins.Partners.Helpers;

namespace SelfEvaluation.Plugins.Galrovia.Helpers {
    public class SecurityHelpers {

        public static void SetUsername(HttpSessionState webSession, string username) {
            webSession["CurrentUsername"] = username;
        }

        public static string GetUsername(HttpSessionState webSession) {
            return (webSession["CurrentUsername"] == null) ? null : webSession["CurrentUsername"].ToString();
        }

        public static void LoginUser(HttpSessionState webSession, User user) {
            webSession["CurrentUserId"] = user.Id;
        }

        public static void LogoutUser(HttpSessionState webSession) {
            webSession.Remove("CurrentUserId");
        }

        public static User GetLoggedInUser(HttpContext context) {
            // Queries the database only on the first call in a request; later calls reuse the User
            // cached in Items. With no id in the session the result is null, unless Items already
            // holds a user.
            if (context.Session["CurrentUserId"] != null && context.Items["CurrentUser"] == null) {
                context.Items["CurrentUser"] = DbSession.Get<User>(context.Session["CurrentUserId"]);
            }
            return context.Items["CurrentUser"] as User;
        }

        public static bool IsLoggedInUser(HttpSessionState webSession) {
            return (webSession["CurrentUserId"] != null) ? true : false;
        }

        /// <summary>
        /// Expects the NHibernate session to have been put into Items under "NHibernateSession"
        /// before any lookup; otherwise this property yields null.
        /// </summary>
        private static ISession DbSession {
            get { return (ISession)HttpContext.Current.Items["NHibernateSession"]; }
        }

        public static bool AuthenticateUser(string login, string password) {
            AuthenticationService authenticationService = new AuthenticationService();
            // The login is sent with a fixed domain prefix, as a username token over
            // transport-level security.
            UsernameTokenProvider usernameTokenProvider = new UsernameTokenProvider(
                "exampledomain\\" + login, password);
            UsernameOverTransportAssertion usernamePolicyAssertion = new UsernameOverTransportAssertion();
            usernamePolicyAssertion.UsernameTokenProvider = usernameTokenProvider;
            usernamePolicyAssertion.ServiceActor = "http://identity.example/security/webservicesecurity";
            Policy policy = new Policy(usernamePolicyAssertion);
            authenticationService.SetPolicy(policy);
            // Any exception from the service call counts as a failed login.
            try {
                bool isValid = authenticationService.Authenticate("YOUR_APPLICATION_ID");
                return (isValid) ? true : false;
            } catch (Exception ex) {
                return false;
            }
        }
    }
}
