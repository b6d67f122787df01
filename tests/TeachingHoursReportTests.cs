using ExcelDataReader;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// Admin/Reports/TeachingHours.aspx: the hours each member gave in the evaluation's five hour questions (form objects
/// keyed 3-patient-care, 3-teaching, 3-research, 3-adminwork, 3-other), exported as an Excel (.xls) workbook.
/// </summary>
public class TeachingHoursReportTests
{
    private const int Year = 2062;
    /// <summary>
    /// Same order as the export's columns after Name; questions[i] below follows it.
    /// </summary>
    private static readonly string[] Keys = { "3-patient-care", "3-teaching", "3-research", "3-adminwork", "3-other" };

    /// <summary>
    /// ExcelDataReader needs the code-page encodings to read .xls workbooks on .NET, so they are
    /// registered once before any test runs.
    /// </summary>
    static TeachingHoursReportTests() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

    /// <summary>An evaluation with the five hour questions, one text field each; returns the (object, field) ids.</summary>
    private static (int Object, int Field)[] HourQuestions(int evaluationId) =>
        Keys.Select(key =>
        {
            // The key is what ties an object to its hour column; the label only repeats it.
            int objectId = ReportData.FormObject(evaluationId, "SingleLineTextObject", key, "{ \"labelText\": \"" + key + "\" }");
            return (objectId, ReportData.FormField(objectId, "TextBoxField", 0, "{ \"width\": 50 }"));
        }).ToArray();

    /// <summary>Chooses the department (a postback, as the list does) and the year, runs the export and reads its sheet.</summary>
    private static List<string[]> Export(int departmentId, int year)
    {
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        // The year list follows the department, so the department is posted back first and the
        // year is chosen only on the page that comes back.
        var page = browser.Get("Admin/Reports/TeachingHours.aspx").PostBack("ddlDepartment", "", new() { ["ddlDepartment"] = departmentId.ToString() });
        var export = page.Submit("btnRun", new() { ["ddlYear"] = year.ToString() });
        Assert.Equal("attachment; filename=TeachingHours.xls", export.Response.Content.Headers.ContentDisposition?.ToString());
        // The binary reader accepts only a real .xls workbook.
        using var reader = ExcelReaderFactory.CreateBinaryReader(new MemoryStream(export.Body));
        var rows = new List<string[]>();
        while (reader.Read())
            rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i)?.ToString() ?? "").ToArray());
        return rows;
    }

    [Fact]
    public void ExportHoldsEachMembersHoursOfTheYear()
    {
        int department = ReportData.Department(), evaluation = ReportData.Evaluation(department, Year);
        var questions = HourQuestions(evaluation);
        // The same keys in last year's evaluation and in another department's: rows must come only
        // from the chosen department and year.
        HourQuestions(ReportData.Evaluation(department, Year - 1));
        int other = ReportData.Department(), otherEvaluation = ReportData.Evaluation(other, Year);
        var otherQuestions = HourQuestions(otherEvaluation);
        // This 99 must not appear anywhere in the export.
        int otherResponse = ReportData.Response(otherEvaluation, Db.User(Db.NewLogin("hours"), "Faculty", departmentId: other));
        ReportData.Value(otherResponse, otherQuestions[1].Object, otherQuestions[1].Field, "99");
        string first = Db.NewLogin("hours"), second = Db.NewLogin("hours");
        int firstResponse = ReportData.Response(evaluation, Db.User(first, "Faculty", departmentId: department));
        int secondResponse = ReportData.Response(evaluation, Db.User(second, "Faculty", departmentId: department));
        // The first member answers all five, 10 to 50 in key order; the second answers only
        // teaching, so the other cells stay empty, not zero.
        for (int i = 0; i < 5; i++)
            ReportData.Value(firstResponse, questions[i].Object, questions[i].Field, (10 * (i + 1)).ToString());
        ReportData.Value(secondResponse, questions[1].Object, questions[1].Field, "7");

        var rows = Export(department, Year);

        Assert.Equal(new[] { "Name", "Patient Care Hours", "Teaching Hours", "Research Hours", "Admin Work Hours", "Other Hours" }, rows[0]);
        // Both sides are sorted, so the export's row order is not asserted.
        Assert.Equal(new[]
        {
            $"{first}, Test|10|20|30|40|50",
            $"{second}, Test||7|||",
        }.OrderBy(r => r), rows.Skip(1).Select(r => string.Join("|", r)).OrderBy(r => r));
    }

    [Fact]
    public void ExportOfAYearWithoutResponsesHoldsOnlyTheHeader()
    {
        int department = ReportData.Department(), evaluation = ReportData.Evaluation(department, Year);
        var questions = HourQuestions(evaluation);
        int response = ReportData.Response(evaluation, Db.User(Db.NewLogin("hours"), "Faculty", departmentId: department));
        ReportData.Value(response, questions[0].Object, questions[0].Field, "12");
        // Answers exist only in the later year; exporting the earlier one, which has questions but
        // no responses, gives the header row alone.
        HourQuestions(ReportData.Evaluation(department, Year - 1));

        var rows = Export(department, Year - 1);

        Assert.Single(rows);
        Assert.Equal("Name", rows[0][0]);

        // a department without evaluations has no year: Run shows the page again instead of failing
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        // A brand-new department has no evaluation, so no year is posted with Run.
        var page = browser.Get("Admin/Reports/TeachingHours.aspx").PostBack("ddlDepartment", "", new() { ["ddlDepartment"] = ReportData.Department().ToString() });
        Assert.Equal(System.Net.HttpStatusCode.OK, page.Submit("btnRun").Status);
    }
}

/// <summary>The teaching hours report with the Galrovia plugins (their administration plugin and its queries).</summary>
[Trait("Run", "Galrovia")]
public class TeachingHoursReportGalroviaTests : TeachingHoursReportTests
{
}
