/*
 * Keeps a web user's login state in the ASP.NET session and checks credentials against a remote
 * authentication web service. Login stores only the user's id in the session under
 * "CurrentUserId"; GetLoggedInUser turns that id into a User entity through an NHibernate session
 * taken from the current request's Items. It caches the entity in HttpContext.Items, so each
 * request loads it at most once. The username is kept under a separate session key from the id.
 */
using System.Web.SessionState;
using NHibernate.Event;
using NHibernate.Linq;
using SelfEvaluation.Domain.Entities;
using System.Web;
using NHibernate;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security.Tokens;
using SelfEvaluation.Plugins.Elrerex.Helpers;

namespace SelfEvaluation.Plugins.Elrerex.Helpers
{
    public class SecurityHelpers
    {
        public static void SetUsername(HttpSessionState webSession, string username)
        {
            webSession["CurrentUsername"] = username;
        }

        public static string GetUsername(HttpSessionState webSession)
        {
            if (webSession["CurrentUsername"] != null)
                return webSession["CurrentUsername"].ToString();
            
            return null;
        }

        public static void LoginUser(HttpSessionState webSession, User user)
        {
            webSession["CurrentUserId"] = user.Id;
        }

        public static void LogoutUser(HttpSessionState webSession)
        {
            webSession.Remove("CurrentUserId");
        }

        /// <summary>
        /// The second part of the condition avoids a repeat database load when an earlier call in
        /// the same request already cached the entity. With no stored id it returns whatever is
        /// under "CurrentUser", which is normally null.
        /// </summary>
        public static User GetLoggedInUser(HttpContext context)
        {
            if (context.Session["CurrentUserId"] != null && context.Items["CurrentUser"] == null)
            {
                // DbSession reads HttpContext.Current rather than the context argument, and it
                // expects an ISession to have been stored under "NHibernateSession" first.
                context.Items["CurrentUser"] = DbSession.Get<User>(context.Session["CurrentUserId"]);
            }
            return context.Items["CurrentUser"] as User;
        }

        public static bool IsLoggedInUser(HttpSessionState webSession)
        {
            if (webSession["CurrentUserId"] != null)
                return true;

            return false;
        }

        public static bool AuthenticateUser(string login, string password)
        {
            AuthenticationService service = new AuthenticationService();
            // The login is prefixed with a fixed domain before it is sent as a username token.
            UsernameTokenProvider provider = new UsernameTokenProvider("exampledomain\\" + login, password);
            UsernameOverTransportAssertion a = new UsernameOverTransportAssertion();
            a.UsernameTokenProvider = provider;
            a.ServiceActor = "http://identity.example/security/webservicesecurity";
            Policy p = new Policy(new PolicyAssertion[] { a });
            service.SetPolicy(p);
            try
            {
                if(service.Authenticate("YOUR_APPLICATION_ID"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(System.Exception)
            {
                return false;
            }
        }

        private static ISession DbSession
        {
            get
            {
                return (ISession)System.Web.HttpContext.Current.Items["NHibernateSession"];
            }
        }
    }
}
