/*
 * Decides whether a web request is signed in, checks a login and password, and checks that a user
 * record is complete enough to use the application. IsAuthenticated reads the ASP.NET session
 * first and falls back to a request server variable, which it caches in the session.
 * HasValidConfiguration applies role-based rules on department and delegates, then loads the user
 * with superiors through the entity repository.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Web;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Queries;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins.Galrovia.Helpers;

namespace SelfEvaluation.Plugins.Galrovia
{
    public class AuthenticationPlugin : IAuthenticationPlugin
    {
        public bool IsAuthenticated()
        {
            // A non-empty session login means the request was already authenticated. This check
            // needs HttpContext.Current and session state to be available.
            if (HttpContext.Current.Session["UserLogin"] != null && HttpContext.Current.Session["UserLogin"].ToString() != string.Empty)
                return true;

            if (HttpContext.Current.Request.ServerVariables["HTTP_CT_REMOTE_USER"] != null && HttpContext.Current.Request.ServerVariables["HTTP_CT_REMOTE_USER"] != string.Empty)
            {
                // Copying the server variable into the session lets later calls succeed through
                // the first check even if the variable is absent then.
                HttpContext.Current.Session["UserLogin"] = HttpContext.Current.Request.ServerVariables["HTTP_CT_REMOTE_USER"];
                return true;
            }

            return false;
        }

        public bool IsValidUser(string login, string password)
        {
            // In the SysDev and SysDevTest environments every login and password is accepted
            // without calling SecurityHelpers.
            if (EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.SysDev || EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.SysDevTest)
                return true;

            return SecurityHelpers.AuthenticateUser(login, password);
        }

        public bool HasValidConfiguration(User user)
        {
            // Users who are not System Administrator, Faculty Administrator or Central Office must
            // have a department.
            if (user.UserType != "System Administrator" && user.UserType != "Faculty Administrator" && user.UserType != "Central Office" && user.Department == null)
                return false;

            // Department Chair is also exempt from the delegate rules. Everyone else needs at
            // least one delegate, a primary one when EvaluationRequired is "Yes", and a secondary
            // one when SecondaryEvaluationRequired is "Yes".
            if (user.UserType != "System Administrator" && user.UserType != "Faculty Administrator" && user.UserType != "Central Office" && user.UserType != "Department Chair" && user.PrimaryDelegate == null && user.SecondaryDelegate == null)
                return false;

            if (user.UserType != "System Administrator" && user.UserType != "Faculty Administrator" && user.UserType != "Central Office" && user.UserType != "Department Chair" && user.EvaluationRequired == "Yes" && user.PrimaryDelegate == null)
                return false;

            if (user.UserType != "System Administrator" && user.UserType != "Faculty Administrator" && user.UserType != "Central Office" && user.UserType != "Department Chair" && user.SecondaryEvaluationRequired == "Yes" && user.SecondaryDelegate == null)
                return false;

            // Whatever the role, a user may not be their own primary or secondary delegate.
            if (user.PrimaryDelegate != null && user.Id == user.PrimaryDelegate.Id)
                return false;

            if (user.SecondaryDelegate != null && user.Id == user.SecondaryDelegate.Id)
                return false;

            EntityRepository<User> repository = new EntityRepository<User>();
            // Any exception while loading the user with superiors marks the configuration invalid.
            try
            {
                List<User> superiors = repository.GetList(new UserByIdAndSuperiorsQuery(user.Id));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
