using System;

namespace SelfEvaluation
{
    public class Logout : System.Web.UI.Page
    {
        protected override void OnInit(EventArgs e)
        {
            Session.Remove("UserLogin");
            Session.Remove("AlterEgoLogin");
            Response.Redirect("~/Login.aspx");
        }
    }
}
