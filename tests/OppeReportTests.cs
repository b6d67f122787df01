/*
 * Writes OPPE answers straight into test responses, runs the individual and grouped reports as
 * admin, and compares the report table rows, each flattened to its cells joined by "|". The
 * individual report shows one user's Primary and Secondary blocks for a year. The grouped report
 * counts each answer per division and subdivision and lists the users behind each count. A year
 * whose evaluation has no responses yields an empty table or all-zero counts. The Galrovia
 * subclass runs every test again under that trait.
 */
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// Admin/Reports/OppeIndividual.aspx and OppeGrouped.aspx: the OPPE answers of responses (Responses.Oppe*, MeetingDate)
/// through the administration plugin's OPPE queries.
/// </summary>
public class OppeReportTests
{
    /// <summary>
    /// The no-response cases use Year - 1, so they never see the responses made for Year.
    /// </summary>
    private const int Year = 2061;

    /// <summary>
    /// Each argument is written to its column even when null, so a null leaves that answer unset,
    /// which the reports show as an empty cell or leave out of the counts.
    /// </summary>
    private static void Oppe(int responseId, bool? credentials, bool? assessed, bool? discussed, string comments = null, DateTime? meetingDate = null) =>
        Db.Execute(@"UPDATE Responses SET OppeClinicalCredentials = @credentials, OppeQualityAssessed = @assessed, OppeIssuesDiscussed = @discussed,
                         OppeComments = @comments, MeetingDate = @meetingDate WHERE Id = @responseId",
            new { credentials, assessed, discussed, comments, meetingDate, responseId });

    private static Page RunIndividual(int year, int userId)
    {
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        // The year and user are both sent with the Run button in one submission.
        return browser.Get("Admin/Reports/OppeIndividual.aspx").Submit("btnRun", new() { ["ddlYear"] = year.ToString(), ["ddlUser"] = userId.ToString() });
    }

    [Fact]
    public void IndividualReportShowsThePrimaryAndSecondaryAnswersOfTheYear()
    {
        int department = ReportData.Department(), evaluation = ReportData.Evaluation(department, Year);
        int user = Db.User(Db.NewLogin("oppe"), "Faculty", departmentId: department);
        // The Primary block shows true, false and null as Yes, No and an empty cell, and prints
        // the meeting date as month/day/year. The Secondary response has no meeting date, so that
        // cell is empty.
        Oppe(ReportData.Response(evaluation, user), true, false, null, "Reviewed with the chief", new DateTime(2061, 3, 14));
        Oppe(ReportData.Response(evaluation, user, "Secondary"), false, true, true, "Second site");

        var rows = ReportData.TableRows(RunIndividual(Year, user), "tblResponseCounts");

        Assert.Equal(new[]
        {
            "Primary|", "Meeting Date|03/14/2061", "Has Clinical Credentials|Yes", "Clinical Quality Assessed|No",
            "Quality Issues Discussed|", "Comments|Reviewed with the chief",
            "Secondary|", "Meeting Date|", "Has Clinical Credentials|No", "Clinical Quality Assessed|Yes",
            "Quality Issues Discussed|Yes", "Comments|Second site",
        }, rows.Select(r => string.Join("|", r)));
    }

    [Fact]
    public void IndividualReportOfAYearWithoutResponsesIsEmpty()
    {
        int department = ReportData.Department();
        // The earlier year has an evaluation but no responses, while the user's only response sits
        // in Year.
        ReportData.Evaluation(department, Year - 1);
        int user = Db.User(Db.NewLogin("oppe"), "Faculty", departmentId: department);
        Oppe(ReportData.Response(ReportData.Evaluation(department, Year), user), true, true, true);

        Assert.Empty(ReportData.TableRows(RunIndividual(Year - 1, user), "tblResponseCounts"));
    }

    /// <summary>The grouped report of a department, with its users listed, secondary evaluations excluded or not.</summary>
    private static List<string> RunGrouped(int departmentId, int year, string excludeSecondary)
    {
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        var page = browser.Get("Admin/Reports/OppeGrouped.aspx");
        // The department change posts back as its own event before Run, and the second submission
        // then sends the year, the show-users option and the secondary flag.
        page = page.PostBack("ddlDepartment", "", new() { ["ddlDepartment"] = departmentId.ToString() });
        page = page.Submit("btnRun", new() { ["ddlYear"] = year.ToString(), ["ddlShowUsers"] = "Yes", ["ddlExcludeSecondary"] = excludeSecondary });
        return ReportData.TableRows(page, "tblResponseCounts").Select(r => string.Join("|", r)).ToList();
    }

    [Fact]
    public void GroupedReportCountsAndListsEachDivisionsAnswers()
    {
        int department = ReportData.Department(), other = ReportData.Department();
        int division = ReportData.Division(department), subdivision = ReportData.Subdivision(division), otherDivision = ReportData.Division(other);
        int evaluation = ReportData.Evaluation(department, Year), otherEvaluation = ReportData.Evaluation(other, Year);
        string yes = Db.NewLogin("Yes"), no = Db.NewLogin("No"), sub = Db.NewLogin("Sub"), second = Db.NewLogin("Second");
        int yesId = Db.User(yes, "Faculty", departmentId: department, divisionId: division);
        int noId = Db.User(no, "Faculty", departmentId: department, divisionId: division);
        int subId = Db.User(sub, "Faculty", departmentId: department, divisionId: division, subdivisionId: subdivision);
        int secondId = Db.User(second, "Faculty", departmentId: other, divisionId: otherDivision);
        // This user belongs to the other department but has the tested division as a secondary
        // division, and his response is a Secondary one in the other department's evaluation.
        Db.Execute("UPDATE Users SET SecondaryDivisionId = @division WHERE Id = @secondId", new { division, secondId });
        Oppe(ReportData.Response(evaluation, yesId), true, true, false, meetingDate: new DateTime(2061, 5, 2));
        Oppe(ReportData.Response(evaluation, noId), false, false, true);
        Oppe(ReportData.Response(evaluation, subId), true, null, null);
        Oppe(ReportData.Response(otherEvaluation, secondId, "Secondary"), true, null, null);

        var all = RunGrouped(department, Year, "No");
        var primaryOnly = RunGrouped(department, Year, "Yes");

        string divisionName = (string)Db.Scalar("SELECT Name FROM Divisions WHERE Id = @division", new { division });
        string subdivisionName = (string)Db.Scalar("SELECT Name FROM Subdivisions WHERE Id = @subdivision", new { subdivision });
        // Worked counts for the division: credentials Yes is 2 (yes and second), No is 1 (no);
        // assessed Yes and No are 1 each, and second's null is in neither; discussed is 1 (no);
        // no-issues is 1 (yes, whose discussed is false). The subdivision user is counted only in
        // the subdivision block, where only credentials Yes is non-zero.
        Assert.Equal(new[]
        {
            (string)Db.Scalar("SELECT Name FROM Departments WHERE Id = @department", new { department }) + "|",
            divisionName + "|",
            "Has Clinical Credentials: Yes|2", $"{yes}, Test (05/02/2061)|1", $"{second}, Test|1",
            "Has Clinical Credentials: No|1", $"{no}, Test|1",
            "Clinical Quality Assessed: Yes|1", $"{yes}, Test (05/02/2061)|1",
            "Clinical Quality Assessed: No|1", $"{no}, Test|1",
            "Quality Issues Discussed|1", $"{no}, Test|1",
            "No Quality of Care Issues Discovered|1", $"{yes}, Test (05/02/2061)|1",
            subdivisionName + "|",
            "Has Clinical Credentials: Yes|1", $"{sub}, Test|1",
            "Has Clinical Credentials: No|0", "Clinical Quality Assessed: Yes|0", "Clinical Quality Assessed: No|0",
            "Quality Issues Discussed|0", "No Quality of Care Issues Discovered|0",
        }, all);
        // Excluding secondary evaluations drops the second user, so credentials Yes falls from 2
        // to 1.
        Assert.Contains("Has Clinical Credentials: Yes|1", primaryOnly);
        Assert.DoesNotContain($"{second}, Test|1", primaryOnly);
    }

    [Fact]
    public void GroupedReportOfAYearWithoutResponsesCountsNothing()
    {
        int department = ReportData.Department(), division = ReportData.Division(department);
        int user = Db.User(Db.NewLogin("oppe"), "Faculty", departmentId: department, divisionId: division);
        Oppe(ReportData.Response(ReportData.Evaluation(department, Year), user), true, true, true);
        ReportData.Evaluation(department, Year - 1);

        var rows = RunGrouped(department, Year - 1, "No");

        // Eight rows are expected: the department and division headings and six zero counters,
        // with no user lines.
        Assert.Equal(8, rows.Count);
        Assert.All(rows.Skip(2), r => Assert.EndsWith("|0", r));
    }
}

/// <summary>The OPPE reports with the Galrovia plugins (their administration plugin and its queries).</summary>
[Trait("Run", "Galrovia")]
public class OppeReportGalroviaTests : OppeReportTests
{
}
