using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// Sign-in with RuntimeEnvironment Production: the password goes to the sign-in service (the stand-in of stubs/SignIn,
/// which knows admin/admin), and the Partners plugin also takes the user a front proxy names in CT-Remote-User.
/// </summary>
[Trait("Run", "Production")]
public class ProductionSignInTests
{
    [Fact]
    public void RightPasswordReachesTheStartPage()
    {
        var start = new Browser().SignIn("admin", "admin");

        Assert.EndsWith("/Admin/Home.aspx", start.Url.AbsolutePath);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var page = new Browser().SignIn("admin", "wrong");

        Assert.EndsWith("/Login.aspx", page.Url.AbsolutePath);
        Assert.Contains("Invalid username or password.", page.Text);
    }

    [Fact]
    public void FrontProxyUserIsSignedIn()
    {
        var login = Db.NewLogin("fadmin");
        Db.User(login, "Faculty Administrator");
        var browser = new Browser();
        // The user exists with a role first; no password is posted, and the login comes only from
        // this header.
        browser.Headers.Add("CT-Remote-User", login);

        var start = browser.Get("Login.aspx");

        Assert.EndsWith("/Admin/Home.aspx", start.Url.AbsolutePath);
        // A Faculty Administrator's start page offers Users but not Departments.
        Assert.Contains("Users", start.Text);
        Assert.DoesNotContain("Departments", start.Text);
    }
}
