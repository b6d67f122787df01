using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.MasterPages
{
    /// <summary>
    /// Interaction logic for Print.Master
    /// </summary>
    public class Print : System.Web.UI.MasterPage
    {
        /// <summary>
        /// ASP.NET binds these fields to the markup controls with the same IDs; renaming either
        /// side breaks the binding.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlForm mainForm;
        protected System.Web.UI.WebControls.ContentPlaceHolder pageBodyContentPlaceHolder;

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
