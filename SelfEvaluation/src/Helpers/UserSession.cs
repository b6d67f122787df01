/*
 * Per-user helper kept in the ASP.NET session under "UserSession" and created on first access. The
 * effective login is the alter-ego login when one is set, otherwise the user's own login. The
 * matching user is loaded from the repository on every read of LoginUser. Starting the alter ego
 * stores the current user's alter-ego login in the session. Stopping clears it, so LoginUser
 * returns the user's own account again.
 */
using System;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Helpers
{
    public class UserSession
    {
        /// <summary>
        /// Private, so instances come only from Current.
        /// </summary>
        private UserSession()
        {
        }

        public static UserSession Current
        {
            get
            {
                // Needs a current HTTP request with session state; outside a request
                // HttpContext.Current is null.
                var userSession = (UserSession)System.Web.HttpContext.Current.Session["UserSession"];

                if (null == userSession)
                {
                    userSession = new UserSession();
                    System.Web.HttpContext.Current.Session["UserSession"] = userSession;
                }

                return userSession;
            }
        }

        public User LoginUser
        {
            get 
            {
                // Stays null when neither login is in the session.
                User user = null;
                var alterEgoLogin = (string)System.Web.HttpContext.Current.Session["AlterEgoLogin"];
                var userLogin = string.Empty;

                if (String.IsNullOrEmpty(alterEgoLogin))
                {
                    userLogin = (string)System.Web.HttpContext.Current.Session["UserLogin"];
                }
                else
                {
                    userLogin = alterEgoLogin;
                }

                if (!String.IsNullOrEmpty(userLogin))
                {
                    var userRepository = new UserRepository();
                    user = userRepository.GetByLogin(userLogin);
                }

                return user;
            }
        }

        public bool IsUsingAlterEgo
        {
            get
            {
                var alterEgoLogin = (string)System.Web.HttpContext.Current.Session["AlterEgoLogin"];

                if (!String.IsNullOrEmpty(alterEgoLogin))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public void StartUsingAlterEgo()
        {
            // LoginUser already honours an active alter ego, so calling this again switches to
            // that alter ego's own alter ego, if it has one; otherwise nothing changes.
            var loginUser = LoginUser;

            if (loginUser.AlterEgo != null)
            {
                var userRepository = new UserRepository();

                User alterEgo = userRepository.GetById(loginUser.AlterEgo.Id);
                System.Web.HttpContext.Current.Session["AlterEgoLogin"] = alterEgo.Login;
            }
        }

        public void StopUsingAlterEgo()
        {
            System.Web.HttpContext.Current.Session["AlterEgoLogin"] = null;
        }
    }
}
