// STAND-IN for the OWIN sign-in calls (Microsoft.Owin, Microsoft.Owin.Security and Microsoft.Owin.Host.SystemWeb
// are not served here). It holds only what this project calls, in
// SelfEvaluation/src/Controllers/AccountController.cs:
//     HttpContext.GetOwinContext().Authentication.Challenge("OpenIdConnect");
//     HttpContext.GetOwinContext().Authentication.SignOut("Cookies", "OpenIdConnect");
// (HttpContext there is System.Web.HttpContextBase; the extension method is found through `using System.Web;`).
//
// The sign-in service behind those calls (Okta through OpenID Connect) is not rebuilt:
//   - Challenge(...) only sets the response status to 401 (the controller returns HttpUnauthorizedResult anyway).
//   - SignOut(...) removes the stand-in's sign-in cookie.
//   - The plainest way to have a signed-in identity on this machine is a cookie named "OwinStandIn.User" whose value
//     is the login. StandInCookieAuthenticationModule (an IHttpModule) turns it, on AuthenticateRequest, into
//     HttpContext.User = a GenericPrincipal for that login (authentication type "Cookies"). It checks nothing: it is
//     for local runs and tests only. Register it in Web.config:
//       <system.web><httpModules>
//         <add name="OwinStandIn" type="Microsoft.Owin.Host.SystemWeb.StandInCookieAuthenticationModule, Microsoft.Owin.Host.SystemWeb" />
//       </httpModules></system.web>
//     (under <system.webServer><modules> as well when run by IIS in integrated mode).
using System;
using System.Security.Principal;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace System.Web
{
    /// <summary>Stand-in: the OWIN context of a request.</summary>
    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            if (context == null) throw new ArgumentNullException("context");
            // This builds a new context on every call and needs no OWIN pipeline. The real
            // extension reads the context stored for the request and throws when the request has
            // none.
            return new Microsoft.Owin.Host.SystemWeb.StandInOwinContext(context);
        }
    }
}

namespace Microsoft.Owin
{
    /// <summary>Stand-in: only the Authentication manager.</summary>
    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
    }
}

namespace Microsoft.Owin.Security
{
    /// <summary>Stand-in: only Challenge and SignOut.</summary>
    public interface IAuthenticationManager
    {
        void Challenge(params string[] authenticationTypes);
        void SignOut(params string[] authenticationTypes);
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    /// <summary>Turns the "OwinStandIn.User" cookie into HttpContext.User (see the top of this file).</summary>
    public sealed class StandInCookieAuthenticationModule : IHttpModule
    {
        /// <summary>Name of the cookie holding the signed-in login.</summary>
        public const string CookieName = "OwinStandIn.User";

        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                HttpCookie cookie = context.Request.Cookies[CookieName];
                if (cookie != null && !string.IsNullOrEmpty(cookie.Value))
                {
                    context.User = new GenericPrincipal(new GenericIdentity(cookie.Value, "Cookies"), new string[0]);
                }
            };
        }

        public void Dispose()
        {
        }
    }

    internal sealed class StandInOwinContext : IOwinContext, IAuthenticationManager
    {
        private readonly HttpContextBase context;

        internal StandInOwinContext(HttpContextBase context)
        {
            this.context = context;
        }

        public IAuthenticationManager Authentication
        {
            get { return this; }
        }

        public void Challenge(params string[] authenticationTypes)
        {
            // The OpenID Connect sign-in is not rebuilt: a challenge is the 401 status only.
            context.Response.StatusCode = 401;
        }

        public void SignOut(params string[] authenticationTypes)
        {
            HttpCookie expired = new HttpCookie(StandInCookieAuthenticationModule.CookieName, string.Empty);
            expired.Expires = new DateTime(2000, 1, 1);
            expired.Path = "/";
            context.Response.Cookies.Add(expired);
        }
    }
}
