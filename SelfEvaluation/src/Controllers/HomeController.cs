/*
 * Sends the site's root action to the login page.
 */
using System.Web.Mvc;

namespace SelfEvaluation.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return Redirect("~/Login.aspx");
        }
    }
}
