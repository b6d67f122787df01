using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using NHibernate;
using SelfEvaluation.Helpers;

namespace SelfEvaluation
{
    /// <summary>
    /// Interaction logic for Global.asax: mappings and routes at start, one NHibernate session a request,
    /// the signed-in identity's login handed on to the session.
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// Runs once per application, so AutoMapper maps and routes are registered a single time.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            AutoMapperConfiguration.Configure();

            // Both routes take a default action, so "Account" alone goes to Login and "Home" alone
            // to Index.
            RouteTable.Routes.MapRoute("Account", "Account/{action}", new { controller = "Account", action = "Login" });
            RouteTable.Routes.MapRoute("Home", "Home/{action}", new { controller = "Home", action = "Index" });
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Every request opens its own session, kept in Items so data access within that
            // request shares it.
            HttpContext.Current.Items["NHibernateSession"] = SessionFactory.Instance.OpenSession();
        }

        /// <summary>
        /// Session state is readable only from this event onward.
        /// </summary>
        protected void Application_PostAcquireRequestState(object sender, EventArgs e)
        {
            // a signed-in identity (OpenID Connect) names the session's login where the session has none
            var context = HttpContext.Current;
            // Session is null for handlers that use no session state, so that case is skipped.
            if (context.Session != null && context.Session["UserLogin"] == null && context.User != null && context.User.Identity.IsAuthenticated)
            {
                context.Session["UserLogin"] = context.User.Identity.Name;
            }
        }

        /// <summary>
        /// The null check covers requests that ended before BeginRequest stored a session.
        /// </summary>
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
