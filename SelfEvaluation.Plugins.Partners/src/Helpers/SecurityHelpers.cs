using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using NHibernate;
using NHibernate.Criterion;
using Microsoft.Web.Services3.Design;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins.Partners.Helpers
{
    /// <summary>
    /// Static helpers that keep the logged-in user's id and username in session state and check
    /// credentials against the authentication service.
    /// </summary>
    public class SecurityHelpers
    {
        // Sets the currently logged in user's username in session state.
        public static void SetUsername(HttpSessionState webSession, string username)
        {
            webSession["CurrentUsername"] = username;
        }

        /// <summary>
        /// Returns null when no username has been stored for this session.
        /// </summary>
        public static string GetUsername(HttpSessionState webSession)
        {
            if (webSession["CurrentUsername"] != null) return webSession["CurrentUsername"].ToString();
            else return null;
        }

        // Sets the currently logged in user's user id in session state.
        public static void LoginUser(HttpSessionState webSession, User user)
        {
            webSession["CurrentUserId"] = user.Id;
        }

        // Clears the logged in user's user id from session state to log them out.
        public static void LogoutUser(HttpSessionState webSession)
        {
            webSession.Remove("CurrentUserId");
        }

        /// <summary>
        /// Loads the user at most once per request by caching it in HttpContext.Items, so later
        /// calls in the same request reuse that entity. Returns null when no user id is in session,
        /// or when Get finds no user with that id.
        /// </summary>
        public static User GetLoggedInUser(HttpContext context)
        {
            if (context.Session["CurrentUserId"] != null && context.Items["CurrentUser"] == null)
            {
                // Needs an NHibernate session stored under "NHibernateSession" in the request
                // items before this runs.
                context.Items["CurrentUser"] = DbSession.Get<User>(context.Session["CurrentUserId"]);
            }

            return context.Items["CurrentUser"] as User;
        }

        // Checks if a user is logged in.
        // webSession - the current web session
        // Returns True if the user logged in, else returns False.
        public static bool IsLoggedInUser(HttpSessionState webSession)
        {
            if (webSession["CurrentUserId"] != null) return true;
            else return false;
        }

        // Checks if the user's credentials is valid Windows login credentials.
        // returns True if the login credentials is valid, else returns False.
        public static bool AuthenticateUser(string login, string password)
        {
            AuthenticationService authenticationService = new AuthenticationService();
            // The bare login is prefixed with the fixed domain, so callers pass the account name
            // without a domain.
            UsernameTokenProvider token = new UsernameTokenProvider("corpdomain\\" + login, password);
            UsernameOverTransportAssertion policyAssertion = new UsernameOverTransportAssertion();
            policyAssertion.UsernameTokenProvider = token;
            policyAssertion.ServiceActor = "http://auth.example/security/webservicesecurity";
            authenticationService.SetPolicy(new Microsoft.Web.Services3.Design.Policy(policyAssertion));

            // Any exception from the service call is reported as false, so callers can't tell a
            // failed call from rejected credentials.
            try
            {
                if (authenticationService.Authenticate("APP_ID_PLACEHOLDER"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Per-request NHibernate session; only usable inside a request that has stored it under
        /// this key.
        /// </summary>
        private static NHibernate.ISession DbSession
        {
            get { return (NHibernate.ISession)HttpContext.Current.Items["NHibernateSession"]; }
        }
    }
}
