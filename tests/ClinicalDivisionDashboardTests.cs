/*
 * Sets up a faculty member whose three division sources disagree and who is pending in
 * user_clinical_divisions. As admin, a test reads that member's dashboard row and saves a choice
 * by posting hidChoices as the page script would. Row finds the member by the first cell
 * "LastName, Test" and takes the setchoice arguments from each cell's onclick. Back-dating
 * LAST_CHANGE by 400 days shows how a completed choice is listed later.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// Admin/Reports/ClinicalDivisionDashboard.aspx: faculty whose clinical division differs between this system (FACR),
/// CAPS and MDSTAFF (user_clinical_divisions); a choice sets the user's clinical division or makes them research only.
/// </summary>
public class ClinicalDivisionDashboardTests
{
    private record Member(int UserId, string LastName, string Facr, string Caps, string MdStaff);

    /// <summary>A faculty member pending review whose three sources name three different divisions.</summary>
    private static Member PendingMember()
    {
        int department = ReportData.Department();
        string facr = Db.NewLogin("Facr"), caps = Db.NewLogin("Caps"), mdStaff = Db.NewLogin("MdStaff");
        // Each name is given to ReportData.Division with the department, so a saved choice can
        // later be matched to Divisions by name.
        foreach (var name in new[] { facr, caps, mdStaff }) ReportData.Division(department, name);
        string login = Db.NewLogin("clin");
        // With firstName defaulting to "Test" and lastName to the login, the dashboard's name cell
        // reads "<login>, Test".
        int userId = Db.User(login, "Faculty", departmentId: department);
        Db.Execute(@"INSERT INTO user_clinical_divisions (UserId, SELFEVAL_VERSION, CAPS_VERSION, MDSTAFF_VERSION, STATUS, LAST_CHANGE)
                     VALUES (@userId, @facr, @caps, @mdStaff, 'PENDING', GETDATE())", new { userId, facr, caps, mdStaff });
        return new Member(userId, login, facr, caps, mdStaff);
    }

    private static Page Dashboard(Browser browser) => browser.Get("Admin/Reports/ClinicalDivisionDashboard.aspx");

    /// <summary>The member's row of the results: its cells' texts and the setchoice(row, column, userId, divisionId) of each.</summary>
    private static (string[] Cells, string[] Choices)? Row(Page page, Member member)
    {
        // Raw InnerText is compared, which is enough because a login holds no entities; the first
        // matching row wins.
        var row = page.Document.DocumentNode.Descendants("tr")
            .FirstOrDefault(tr => tr.Elements("td").FirstOrDefault()?.InnerText == member.LastName + ", Test");
        if (row == null) return null;
        var cells = row.Elements("td").ToList();
        // A cell without onclick yields "" in Choices; cell texts are de-entitized so division
        // names compare as stored.
        return (cells.Select(td => HtmlAgilityPack.HtmlEntity.DeEntitize(td.InnerText)).ToArray(),
            cells.Select(td => Regex.Match(td.GetAttributeValue("onclick", ""), @"setchoice\((.*)\);").Groups[1].Value).ToArray());
    }

    /// <summary>Saves a choice as the page's script does: "userId,divisionId" (the last two setchoice arguments) in hidChoices.</summary>
    private static Page Choose(Page page, string setchoiceArguments)
    {
        // Splitting on commas assumes no argument contains one: "0,2,57,9" posts "57,9".
        var arguments = setchoiceArguments.Split(',');
        return page.Submit("btnSave", new() { ["hidChoices"] = arguments[2] + "," + arguments[3] });
    }

    [Fact]
    public void ChosenDivisionIsStoredAndShownAsTheSystemsVersionAYearLater()
    {
        var member = PendingMember();
        var browser = new Browser();
        browser.SignIn("admin", "admin");

        var before = Row(Dashboard(browser), member);
        // The cells run name, FACR, CAPS, MDSTAFF, Research Only, so index 2 picks the CAPS
        // division.
        var saved = Choose(Dashboard(browser), before.Value.Choices[2]);
        // In SQL Server, a datetime minus 400 subtracts days, which puts the last change more than
        // a year back.
        Db.Execute("UPDATE user_clinical_divisions SET LAST_CHANGE = GETDATE() - 400 WHERE UserId = @userId", new { member.UserId });
        var yearLater = Row(Dashboard(browser), member);

        Assert.Equal(new[] { member.LastName + ", Test", member.Facr, member.Caps, member.MdStaff, "Research Only" }, before.Value.Cells);
        // Right after saving, the member is gone from the dashboard that the save returns.
        Assert.Null(Row(saved, member));
        var stored = Db.Rows(@"SELECT u.ClinicalDivisionId, u.ResearchOnly, d.SELFEVAL_VERSION, d.STATUS FROM Users u
                               INNER JOIN user_clinical_divisions d ON d.UserId = u.Id WHERE u.Id = @userId", new { member.UserId }).Single();
        Assert.Equal(Db.Scalar("SELECT Id FROM Divisions WHERE Name = @caps", new { member.Caps }), stored["ClinicalDivisionId"]);
        Assert.Equal(false, stored["ResearchOnly"]);
        Assert.Equal(member.Caps, stored["SELFEVAL_VERSION"]);
        Assert.Equal("COMPLETE", stored["STATUS"]);
        // The FACR column now shows the CAPS name because SELFEVAL_VERSION was set to it, and the
        // row is listed again.
        Assert.Equal(new[] { member.LastName + ", Test", member.Caps, member.Caps, member.MdStaff, "Research Only" }, yearLater.Value.Cells);
    }

    [Fact]
    public void ResearchOnlyClearsTheDivisionAndLeavesTheDashboardForGood()
    {
        var member = PendingMember();
        // Giving the user a division first makes its clearing visible.
        Db.Execute("UPDATE Users SET ClinicalDivisionId = (SELECT Id FROM Divisions WHERE Name = @facr) WHERE Id = @userId", new { member.Facr, member.UserId });
        var browser = new Browser();
        browser.SignIn("admin", "admin");

        // Index 4 is the Research Only cell.
        Choose(Dashboard(browser), Row(Dashboard(browser), member).Value.Choices[4]);
        Db.Execute("UPDATE user_clinical_divisions SET LAST_CHANGE = GETDATE() - 400 WHERE UserId = @userId", new { member.UserId });

        var stored = Db.Rows(@"SELECT u.ClinicalDivisionId, u.ResearchOnly, d.SELFEVAL_VERSION, d.STATUS FROM Users u
                               INNER JOIN user_clinical_divisions d ON d.UserId = u.Id WHERE u.Id = @userId", new { member.UserId }).Single();
        Assert.Null(stored["ClinicalDivisionId"]);
        Assert.Equal(true, stored["ResearchOnly"]);
        // The system's version becomes an empty string, not NULL.
        Assert.Equal("", stored["SELFEVAL_VERSION"]);
        Assert.Equal("COMPLETE", stored["STATUS"]);
        // Unlike a chosen division, this row stays off the dashboard after the 400-day shift.
        Assert.Null(Row(Dashboard(browser), member));
    }

    [Fact]
    public void MembersWhoseSourcesAgreeAreNotListed()
    {
        var member = PendingMember();
        // CAPS now equals FACR and MDSTAFF is blank, so a blank source is expected not to count as
        // a disagreement.
        Db.Execute("UPDATE user_clinical_divisions SET CAPS_VERSION = SELFEVAL_VERSION, MDSTAFF_VERSION = '' WHERE UserId = @userId", new { member.UserId });
        var browser = new Browser();
        browser.SignIn("admin", "admin");

        Assert.Null(Row(Dashboard(browser), member));
    }
}
