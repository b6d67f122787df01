/*
 * Tests sign-in, sign-out and the start page through the Browser helper, checking the final URL
 * after redirects and the page text. Each test opens a new Browser, so it starts with no cookies
 * or session.
 */
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>Sign-in and start: Default.aspx, Login.aspx with the authentication and navigation plugins, Logout.aspx.</summary>
public class SignInTests
{
    [Fact]
    public void AdministratorSignsInAndLandsOnTheAdministrationHome()
    {
        var browser = new Browser();
        // With no path and no session, the site sends the browser to the login page.
        var login = browser.Get("");
        Assert.EndsWith("/Login.aspx", login.Url.AbsolutePath);

        var start = browser.SignIn("admin");

        Assert.EndsWith("/Admin/Home.aspx", start.Url.AbsolutePath);
        Assert.Contains("Departments", start.Text);
        Assert.Contains("Reminder templates", start.Text);
    }

    [Fact]
    public void UnknownLoginIsNotConfigured()
    {
        // Db.NewLogin only makes a name here. No Db.User row is added for it, so sign-in finds no
        // matching user and stays on the login page.
        var page = new Browser().SignIn(Db.NewLogin("nobody"));

        Assert.EndsWith("/Login.aspx", page.Url.AbsolutePath);
        Assert.Contains("User not configured for this application.", page.Text);
    }

    [Fact]
    public void EmptyLoginIsRefusedByTheValidation()
    {
        var page = new Browser().SignIn("");

        Assert.EndsWith("/Login.aspx", page.Url.AbsolutePath);
        Assert.Contains("Please enter your username.", page.Text);
    }

    [Fact]
    public void LoggingOutEndsTheSession()
    {
        var browser = new Browser();
        browser.SignIn("admin");

        var afterLogout = browser.Get("Logout.aspx");
        // Asking for a protected page after logout shows the session is gone, not only that
        // Logout.aspx redirected.
        var adminHome = browser.Get("Admin/Home.aspx");

        Assert.EndsWith("/Login.aspx", afterLogout.Url.AbsolutePath);
        Assert.EndsWith("/Login.aspx", adminHome.Url.AbsolutePath);

        // Signed in through OpenID Connect: the OWIN stand-in's cookie alone.
        var withCookie = new Browser();
        // Only the cookie is set, with no SignIn call, so reaching the administration home proves
        // the cookie alone signs the user in.
        withCookie.Cookies.Add(Browser.Site, new System.Net.Cookie("OwinStandIn.User", "admin"));
        Assert.EndsWith("/Admin/Home.aspx", withCookie.Get("Account/Login").Url.AbsolutePath);

        // Logout must end this cookie-based sign-in too.
        Assert.EndsWith("/Login.aspx", withCookie.Get("Logout.aspx").Url.AbsolutePath);
        Assert.EndsWith("/Login.aspx", withCookie.Get("Admin/Home.aspx").Url.AbsolutePath);
        // After logout, a normal sign-in in the same browser still works.
        Assert.EndsWith("/Admin/Home.aspx", withCookie.SignIn("admin").Url.AbsolutePath);
    }
}
