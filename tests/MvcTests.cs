/*
 * Checks the MVC Account and Home routes. Home/Index and Account/PostLogout send a visitor to
 * Login.aspx. Account/Login answers 401 until an identity cookie is present and then redirects by
 * role. Account/Logout clears an alter-ego switch. Chair creates a fresh department and chair on
 * each call and can point the chair at an alter ego.
 */
using System.Net;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// The MVC routes Account (Login, Logout, PostLogout) and Home (Index); a signed-in OpenID Connect identity is the
/// OWIN stand-in's cookie (stubs/Owin).
/// </summary>
public class MvcTests
{
    private static int Chair(out string login, int? alterEgoId = null)
    {
        login = Db.NewLogin("chair");
        var departmentId = Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Dept") });
        var id = Db.User(login, "Department Chair", departmentId: departmentId);
        // AlterEgoId is set only when an id is given; otherwise it is left as inserted.
        if (alterEgoId.HasValue) Db.Execute("UPDATE Users SET AlterEgoId = @alterEgoId WHERE Id = @id", new { alterEgoId, id });
        return id;
    }

    [Fact]
    public void HomeIndexAndPostLogoutSendToLogin()
    {
        var home = new Browser().Get("Home/Index");
        var postLogout = new Browser().Get("Account/PostLogout");

        Assert.EndsWith("/Login.aspx", home.Url.AbsolutePath);
        Assert.EndsWith("/Login.aspx", postLogout.Url.AbsolutePath);
    }

    [Fact]
    public void AccountLoginChallengesUntilSignedInThenSendsToTheStartPage()
    {
        Chair(out var chair);
        var administrator = Db.NewLogin("admin");
        Db.User(administrator, "System Administrator");
        var withoutDepartment = Db.NewLogin("faculty");
        Db.User(withoutDepartment, "Faculty");
        Page SignedIn(string login)
        {
            var browser = new Browser();
            // The cookie carries the login by name, with no password, and is sent to the site's
            // base address.
            browser.Cookies.Add(Browser.Site, new Cookie("OwinStandIn.User", login));
            return browser.Get("Account/Login");
        }

        var challenged = new Browser().Get("Account/Login");

        Assert.Equal(HttpStatusCode.Unauthorized, challenged.Status);
        Assert.EndsWith("/DelegateQueue.aspx", SignedIn(chair).Url.AbsolutePath);
        Assert.EndsWith("/Admin/Home.aspx", SignedIn(administrator).Url.AbsolutePath);
        // The error key is in the query string, so PathAndQuery is compared instead of
        // AbsolutePath.
        Assert.EndsWith("/Error.aspx?errorKey=userConfigError", SignedIn(withoutDepartment).Url.PathAndQuery);
    }

    [Fact]
    public void AccountLogoutEndsTheAlterEgoAndSendsToLogin()
    {
        var first = Chair(out var login);
        // The second chair points at the first here, and the next UPDATE points the first back, so
        // each is the other's alter ego.
        var alterEgo = Chair(out _, first);
        Db.Execute("UPDATE Users SET AlterEgoId = @alterEgo WHERE Id = @first", new { alterEgo, first });
        var browser = new Browser();
        browser.SignIn(login);
        // Posting back the toggle link switches the signed-in chair to the alter ego.
        var usingAlterEgo = browser.Get("DelegateQueue.aspx").PostBack("lbToggleAlterEgo");

        // SendOnce returns the raw response, so the redirect status and its Location header can be
        // checked directly.
        var loggedOut = browser.SendOnce(new HttpRequestMessage(HttpMethod.Post, "Account/Logout"));
        var queue = browser.Get("DelegateQueue.aspx");

        Assert.Contains("Switch To Department Chair Account", usingAlterEgo.Text);
        Assert.Equal(HttpStatusCode.Redirect, loggedOut.StatusCode);
        Assert.EndsWith("/Login.aspx", loggedOut.Headers.Location.OriginalString);
        // After the logout, the same browser's queue shows a different toggle label from the one
        // it showed while switched.
        Assert.Contains("Switch To Conference Leader Account", queue.Text);
    }
}
