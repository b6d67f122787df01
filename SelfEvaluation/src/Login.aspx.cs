using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation
{
    public partial class Login : System.Web.UI.Page
    {
        /// <summary>
        /// Authenticated users are sent to their start page. When an auto-login user id is
        /// configured, unauthenticated requests are logged in as that user without a password.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Get the authentication and navigation plugins
            IAuthenticationPlugin authenticationPlugin = PluginLoader.GetAuthenticationPlugin();
            INavigationPlugin navigationPlugin = PluginLoader.GetNavigationPlugin();

            if (authenticationPlugin.IsAuthenticated())
            {
                User loginUser = UserSession.Current.LoginUser;

                // If a valid user isn't returned...
                if (loginUser == null)
                    pnlError.Visible = true;

                // If some of the required user configurdation fields are missing, redirect to an error page...
                else if (!authenticationPlugin.HasValidConfiguration(loginUser))
                    Response.Redirect("~/Error.aspx?errorKey=userConfigError");

                // Disable password entry for specific users
                else if ((loginUser.Login == "sample.user1") || (loginUser.Login == "sample.user2"))
                {
                    // These logins stay on this page with password entry disabled instead of being
                    // redirected.
                    tbPassword.Enabled = false;
                   
                }
                
                else
                {
                    // Redirects to the appropriate start/landing page based on the user's role
                    string pageUrl = navigationPlugin.GetStartPage(loginUser);
                    // Redirect ends the request here, so nothing after it runs.
                    Response.Redirect(pageUrl);

                    
                }
            }
            else
            {
                // Support automatically logging in a user via a special web config setting.
                if (EnvironmentHelper.AutoLoginUserId().HasValue)
                {

                    UserRepository repo = new UserRepository();
                    // The configured id must match a user, because its Login is read next.
                    User loginUser = repo.GetById((EnvironmentHelper.AutoLoginUserId().Value));
                    // Setting "UserLogin" is what logs the user in. Logout removes the same key.
                    HttpContext.Current.Session["UserLogin"] = loginUser.Login;
                    string pageUrl = navigationPlugin.GetStartPage(loginUser);
                    Response.Redirect(pageUrl);
                }
            }


        }

        /// <summary>
        /// Handles the click event on the "Login" button.
        /// </summary>
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            // Validate the uesr input...
            if (Page.IsValid)
            {
                // The login account name is compared using the lower-cased part before the first underscore
                string username = tbLogin.Text.ToLower().Split('_').First();

                // Determine if the user is a valid user in the application...
                UserRepository repo = new UserRepository();
                // Only the lowercased text before the first underscore is looked up, so "Ab_2"
                // looks up "ab".
                User loginUser = repo.GetByLogin(username);

                // User not found...
                if (loginUser == null)
                {
                    // A validator added with IsValid false marks the page invalid and carries this
                    // message.
                    CustomValidator loginValidator = new CustomValidator();
                    loginValidator.IsValid = false;
                    loginValidator.ErrorMessage = "User not configured for this application.";
                    Page.Validators.Add(loginValidator);
                }
                else
                {
                    IAuthenticationPlugin authenticationPlugin = PluginLoader.GetAuthenticationPlugin();
                    // The password is checked against the stored login, but the session below
                    // stores the login text exactly as typed.
                    if (authenticationPlugin.IsValidUser(loginUser.Login, tbPassword.Text))
                    {
                        // Log in the user...
                        Session["UserLogin"] = tbLogin.Text;

                        // Get the user from the session...
                        loginUser = UserSession.Current.LoginUser;

                        // If a valid user isn't returned...
                        if (loginUser == null)
                        {
                            // If that typed text doesn't resolve to a user through the session,
                            // the login is undone.
                            pnlError.Visible = true;

                            // Remove the user from the session...
                            Session.Remove("UserLogin");
                        }
                        // If some of the required user configurdation fields are missing, redirect to an error page...
                        else if (!authenticationPlugin.HasValidConfiguration(loginUser))
                            Response.Redirect("~/Error.aspx?errorKey=userConfigError");
                        else
                        {
                            

                            // Redirects to the appropriate start/landing page based on the user's role
                            INavigationPlugin navigationPlugin = PluginLoader.GetNavigationPlugin();
                            // Reached only after the password check passes and the configuration
                            // is valid.
                            string pageUrl = navigationPlugin.GetStartPage(loginUser);
                            Response.Redirect(pageUrl);
                        }
                    }
                    else
                    {
                        // Login not valid... 
                        CustomValidator loginValidator = new CustomValidator();
                        loginValidator.IsValid = false;
                        loginValidator.ErrorMessage = "Invalid username or password.";
                        Page.Validators.Add(loginValidator);
                    }
                }
            }


        }
    }
}
