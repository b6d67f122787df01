using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using NHibernate;
using SelfEvaluation.Helpers;

namespace SelfEvaluation
{
    /// <summary>
    /// Interaction logic for Global.asax: mappings and routes at start, one NHibernate session a request.
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            AutoMapperConfiguration.Configure();

            RouteTable.Routes.MapRoute("Account", "Account/{action}", new { controller = "Account", action = "Login" });
            RouteTable.Routes.MapRoute("Home", "Home/{action}", new { controller = "Home", action = "Index" });
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            HttpContext.Current.Items["NHibernateSession"] = SessionFactory.Instance.OpenSession();
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {
            var session = (ISession)HttpContext.Current.Items["NHibernateSession"];
            if (session != null)
            {
                session.Close();
            }
        }
    }
}
