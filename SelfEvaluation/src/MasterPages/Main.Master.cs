/*
 * Main master page that points the logout link at the configured logout URL on each load and hides
 * the link on the login page itself.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SelfEvaluation.Helpers;
using SelfEvaluation.Configuration;


namespace SelfEvaluation.MasterPages
{
    public class Main : System.Web.UI.MasterPage
    {
        protected HtmlForm mainForm;
        protected HyperLink hlLogout;
        protected ContentPlaceHolder pageBodyContentPlaceHolder;

        protected void Page_Load(object sender, EventArgs e)
        {
            hlLogout.NavigateUrl = SystemSettings.Current.LogoutPageUrl;

            // A user on Login.aspx has nothing to log out of, so the link is hidden there.
            if (this.PageName() == "Login.aspx")
            {
                hlLogout.Visible = false;
            }
        }
    }
}
