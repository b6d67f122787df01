/*
 * Guards the admin home page and shows only the navigation sections the signed-in user's role
 * allows. OnInit reads the session user into currentUser. Anyone not signed in is redirected to
 * the login page, with the current path and query as the return target. Users who are neither
 * system nor faculty administrators are sent to an error page. OnLoad then turns placeholders on
 * by role: system administrators get every section and the system queue, while faculty
 * administrators get a narrower set with the queue link pointing at the delegate queue.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Admin
{
    public partial class Home : System.Web.UI.Page
    {
        /// <summary>
        /// Set in OnInit and read in OnLoad, so OnLoad depends on OnInit having run first in the
        /// page lifecycle.
        /// </summary>
        private User currentUser = null;

        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            // make sure the user is logged in and is a system admin or faculty admin, otherwise redirect
            currentUser = UserSession.Current.LoginUser;
            if (currentUser == null)
            {
                Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
            if (currentUser.UserType != "System Administrator" && currentUser.UserType != "Faculty Administrator")
            {
                Response.Redirect("~/Error.aspx?errorKey=permissionError");
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Load assignments
            Domain.Repositories.AdministratorAssignmentRepository repo = new Domain.Repositories.AdministratorAssignmentRepository();
            // Assignments are loaded for every user but are only consulted in the
            // faculty-administrator branch.
            List<AdministratorAssignment> assignments = repo.GetForUser(currentUser.Id);

            if (currentUser.UserType == "System Administrator")
            {
                phDepartments.Visible = true;
                phUsers.Visible = true;
                phEvaluations.Visible = true;
                phEvaluationQueue.Visible = true;
                hlEvaluationQueue.NavigateUrl = "~/SystemQueue.aspx";
                phReminders.Visible = true;
                phReminderTemplates.Visible = true;
                phReports.Visible = true;

                // The impersonation link appears only for two hard-coded login names.
                if (currentUser.Login == "jdoe1" || currentUser.Login == "asmith")
                {
                    phImpersonate.Visible = true;
                }
            }
            else
            {
                phUsers.Visible = true;
                // Faculty administrators see the evaluations section only when their assignments
                // give them department-level purview.
                if (currentUser.HasDepartmentLevelPurview(assignments))
                {
                    phEvaluations.Visible = true;
                }
                phEvaluationQueue.Visible = true;
                hlEvaluationQueue.NavigateUrl = "~/DelegateQueue.aspx";
                phReminders.Visible = true;
                phReports.Visible = true;
            }
        }

        #endregion
    }
}
