/*
 * Shows the reports home page with a set of report links chosen by the logged-in user's type.
 * OnInit loads the session user into a field, and OnLoad reads that field to switch the
 * placeholders on or off.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Admin.Reports
{
    public partial class Home : System.Web.UI.Page
    {
        /// <summary>
        /// Set in OnInit and read in OnLoad, so OnLoad relies on OnInit having run first.
        /// </summary>
        User currentUser = null;

        protected override void OnInit(EventArgs e)
        {
            currentUser = Helpers.UserSession.Current.LoginUser;
            if (currentUser == null)
            {
                // Response.Redirect with only a URL ends the request, so OnLoad never runs with a
                // null user.
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // This is an exact, case-sensitive string match, and every other user type takes the
            // else branch.
            if (currentUser.UserType == "System Administrator")
            {
                phEvaluationCount.Visible = true;
                phWorkflowProgress.Visible = true;
                phFacultyStatus.Visible = true;
                phCustomReport.Visible = true;
                phQuantifiableQuestions.Visible = true;
                phOppeIndividual.Visible = true;
                phOppeGrouped.Visible = true;
                phClinicalDivisionPicker.Visible = true;
            }
            else 
            {
                // Non-administrators get the same links except the evaluation count and the
                // clinical division picker.
                phEvaluationCount.Visible = false;
                phWorkflowProgress.Visible = true;
                phFacultyStatus.Visible = true;
                phCustomReport.Visible = true;
                phQuantifiableQuestions.Visible = true;
                phOppeIndividual.Visible = true;
                phOppeGrouped.Visible = true;
                phClinicalDivisionPicker.Visible = false;
            }

        }
    }
}
