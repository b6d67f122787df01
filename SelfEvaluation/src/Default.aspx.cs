/*
 * Sends every request for the default page to the login page during initialization, before any
 * load handling runs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Domain;
using SelfEvaluation.Helpers;

namespace SelfEvaluation
{
    /// <summary>
    /// Interaction logic for the Default aspx page
    /// </summary>
    public class Default : System.Web.UI.Page
    {
        protected override void OnInit(EventArgs e)
        {
            Response.Redirect("~/Login.aspx");
        }
    }
}
