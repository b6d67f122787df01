using ClosedXML.Excel;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// Admin/Reports/QuantifiableQuestionsSetup.aspx (the dropdown, checkboxes and checked paragraph questions of an
/// evaluation, to choose from) and QuantifiableQuestions.aspx (the chosen questions' answers counted by division,
/// against the department; its table and Excel exports).
/// </summary>
public class QuantifiableQuestionsReportTests
{
    private const int Year = 2063;

    private class Survey
    {
        public int Department, Evaluation, Rank, Activities, Title;
        public string DepartmentName, First, Second, Empty;
        public Dictionary<string, int> Divisions = new();
    }

    /// <summary>
    /// A department with divisions First, Second and Empty and an evaluation asking "rank" (a dropdown: Yes, No),
    /// "activities" (checkboxes: Research, Clinical) and "title" (a text, no quantifiable question). First: two completed
    /// responses (Yes, Research; No) and one not submitted (Yes); Second: one completed (Yes, Research).
    /// Empty: only a secondary response (Yes) of a member of First.
    /// </summary>
    private static Survey MakeSurvey()
    {
        var token = Db.NewLogin("Qq");
        var survey = new Survey { Department = ReportData.Department(), First = token + "-A", Second = token + "-B", Empty = token + "-C" };
        survey.DepartmentName = (string)Db.Scalar("SELECT Name FROM Departments WHERE Id = @Department", new { survey.Department });
        foreach (var name in new[] { survey.First, survey.Second, survey.Empty })
            survey.Divisions[name] = ReportData.Division(survey.Department, name);
        survey.Evaluation = ReportData.Evaluation(survey.Department, Year);
        survey.Rank = ReportData.FormObject(survey.Evaluation, "DropDownObject", "rank", "{ \"labelText\": \"Your rank\" }");
        int rankField = ReportData.FormField(survey.Rank, "DropDownField", 0, "{ \"width\": 100 }");
        foreach (var (text, position) in new[] { ("Yes", 0), ("No", 1) })
            Db.Insert("INSERT INTO Choices (FieldId, Text, Position, Active) VALUES (@rankField, @text, @position, 1)", new { rankField, text, position });
        survey.Activities = ReportData.FormObject(survey.Evaluation, "CheckboxesObject", "activities", "{ \"labelText\": \"Your activities\" }");
        int research = ReportData.FormField(survey.Activities, "CheckboxField", 0, "{ \"labelText\": \"Research\" }");
        int clinical = ReportData.FormField(survey.Activities, "CheckboxField", 1, "{ \"labelText\": \"Clinical\" }");
        survey.Title = ReportData.FormObject(survey.Evaluation, "SingleLineTextObject", "title", "{ \"labelText\": \"Your title\" }");
        ReportData.FormField(survey.Title, "TextBoxField", 0, "{ \"width\": 100 }");

        int Member(string division) => Db.User(Db.NewLogin("qq"), "Faculty", departmentId: survey.Department, divisionId: survey.Divisions[division]);
        void Answer(int response, string rank, bool? researchAnswer)
        {
            ReportData.Value(response, survey.Rank, rankField, rank);
            if (researchAnswer.HasValue)
            {
                ReportData.Value(response, survey.Activities, research, boolValue: researchAnswer);
                ReportData.Value(response, survey.Activities, clinical, boolValue: false);
            }
        }
        int first = Member(survey.First);
        Answer(ReportData.Response(survey.Evaluation, first), "Yes", true);
        Answer(ReportData.Response(survey.Evaluation, Member(survey.First)), "No", null);
        Answer(ReportData.Response(survey.Evaluation, Member(survey.First), status: "Not Started"), "Yes", null);
        Answer(ReportData.Response(survey.Evaluation, Member(survey.Second)), "Yes", true);
        Db.Execute("UPDATE Users SET SecondaryDivisionId = @empty WHERE Id = @first", new { empty = survey.Divisions[survey.Empty], first });
        Answer(ReportData.Response(survey.Evaluation, first, "Secondary"), "Yes", null);
        return survey;
    }

    /// <summary>The setup page with the survey's department chosen (a postback, as the list does), and a division if given.</summary>
    private static Page Setup(Browser browser, Survey survey, string division = null)
    {
        var page = browser.Get("Admin/Reports/QuantifiableQuestionsSetup.aspx")
            .PostBack("ddlDepartment", "", new() { ["ddlDepartment"] = survey.Department.ToString() });
        return division == null ? page : page.PostBack("ddlDivision", "", new() { ["ddlDivision"] = survey.Divisions[division].ToString() });
    }

    /// <summary>Runs the report as the setup page's Run button does: the ticked questions' ids and the chosen filters in the address.</summary>
    private static Page Run(Browser browser, Page setup, int[] questionIds, string excludeSecondary = "false")
    {
        string Selected(string id) => setup.FormValues().FirstOrDefault(v => v.Key == (setup.Find(id) == null ? id : setup.NameOf(id))).Value ?? "";
        return browser.Get("Admin/Reports/QuantifiableQuestions.aspx?departmentId=" + Selected("ddlDepartment") + "&divisionId=" + Selected("ddlDivision") +
            "&subdivisionId=" + Selected("ddlSubdivision") + "&evaluationId=" + Selected("ddlYear") + "&excludeSecondary=" + excludeSecondary +
            "&showFreeText=false&formObjectIds=" + string.Join(",", questionIds));
    }

    /// <summary>The question, header and answer rows (or every row) of the report's table: its cells' texts joined by "|"
    /// (the bar graph cell left out).</summary>
    private static List<string> Rows(HtmlAgilityPack.HtmlNode table, bool every = false) =>
        table.Descendants("tr").Where(tr => every || tr.GetAttributeValue("class", "") is "questionText" or "answer" || tr.GetAttributeValue("class", "").StartsWith("level"))
            .Select(tr => string.Join("|", tr.Elements("td").Concat(tr.Elements("th")).Where((cell, i) => i != 4)
                .Select(cell => System.Text.RegularExpressions.Regex.Replace(HtmlAgilityPack.HtmlEntity.DeEntitize(cell.InnerText), @"\s+", "")))).ToList();

    [Fact]
    public void SetupListsTheQuantifiableQuestionsAndTheChoiceDecidesWhatTheReportShows()
    {
        var survey = MakeSurvey();
        var browser = new Browser();
        browser.SignIn("admin", "admin");

        var setup = Setup(browser, survey);
        var rank = Run(browser, setup, new[] { survey.Rank });
        var activities = Run(browser, setup, new[] { survey.Activities });

        Assert.Equal(survey.Evaluation.ToString(), setup.Find("ddlYear").Descendants("option").Single(o => o.Attributes.Contains("selected")).GetAttributeValue("value", ""));
        Assert.Equal(new[] { survey.Rank, survey.Activities }.Select(id => id.ToString()),
            setup.Document.DocumentNode.Descendants("input").Where(i => i.GetAttributeValue("class", "") == "select-one").Select(i => i.GetAttributeValue("data-id", "")).Order());
        Assert.Contains("rank DropDown", setup.Text);
        Assert.Contains("activities Checkboxes", setup.Text);
        Assert.DoesNotContain("title", setup.Text);
        string header(string parent) => $"Division|Answer|#|%|{parent}#|{parent}%";
        Assert.Equal(new[]
        {
            "rank-YourrankSelectAll|SelectChildren|DeselectAll",
            header(survey.DepartmentName), $"{survey.First}|Yes|1|50.00%|3|75.00%", $"{survey.First}|No|1|50.00%|1|25.00%",
            header(survey.DepartmentName), $"{survey.Second}|Yes|1|100.00%|3|75.00%", $"{survey.Second}|No|0|0.00%|1|25.00%",
            header(survey.DepartmentName), $"{survey.Empty}|Yes|1|100.00%|3|75.00%", $"{survey.Empty}|No|0|0.00%|1|25.00%",
        }, Rows(rank.Find("tblAnswerData")));
        var activityRows = Rows(activities.Find("tblAnswerData"));
        Assert.StartsWith("activities-Youractivities", activityRows[0]);
        Assert.Contains($"{survey.First}|Research|1|50.00%|2|50.00%", activityRows);
        Assert.Contains($"{survey.Second}|Clinical|0|0.00%|0|0.00%", activityRows);
        Assert.DoesNotContain(activityRows, r => r.StartsWith("rank"));
    }

    private static string Percent(string value) => double.Parse(value, System.Globalization.CultureInfo.InvariantCulture).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "%";

    [Fact]
    public void ExportsHoldTheRowsOfTheReport()
    {
        var survey = MakeSurvey();
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        var report = Run(browser, Setup(browser, survey), new[] { survey.Rank });

        var link = HtmlAgilityPack.HtmlEntity.DeEntitize(report.Find("lbExport").GetAttributeValue("href", ""));
        var table = report.PostBack(System.Text.RegularExpressions.Regex.Match(link, @"__doPostBack\('([^']+)'").Groups[1].Value);
        // as the Export button's script sends "All responses": the ids of the report's response rows
        var allIds = string.Join(",", report.Find("tblAnswerData").Descendants("tr")
            .Where(tr => tr.GetAttributeValue("class", "") == "response").Select(tr => tr.GetAttributeValue("data-id", "")));
        var workbook = report.Submit("btnExportExcel", new() { ["hfExportIds"] = allIds });

        var tableDocument = new HtmlAgilityPack.HtmlDocument();
        tableDocument.LoadHtml(table.Html);
        Assert.Equal(Rows(report.Find("tblAnswerData"), true), Rows(tableDocument.DocumentNode.Element("table"), true));
        Assert.Equal("Export.xls", table.Response.Content.Headers.ContentDisposition?.FileName);
        // each answer in the workbook, with its division's and department's counts, as the report's rows give them
        var expected = Rows(report.Find("tblAnswerData")).Select(r => r.Split('|')).Where(c => c.Length == 6 && c[0] != "Division")
            .SelectMany(c => Enumerable.Repeat($"rank-Yourrank|{c[1]}|{c[4]}|{c[5]}|{c[2]}|{c[3]}", int.Parse(c[2])));
        using var sheet = new XLWorkbook(new MemoryStream(workbook.Body));
        var cells = sheet.Worksheet("Responses").RowsUsed().Select(r => Enumerable.Range(1, 14).Select(i => r.Cell(i).GetString()).ToArray()).ToList();
        Assert.Equal(new[] { "Question", "Answer", "Department", "Department Count", "Department Percent", "Division", "Division Count",
            "Division Percent", "Subdivision", "Subdivision Count", "Subdivision Percent", "Name", "Login", "Email" }, cells[0]);
        Assert.Equal(4, cells.Count - 1);
        Assert.Equal(expected.Order(), cells.Skip(1).Select(c => $"{c[0].Replace(" ", "")}|{c[1]}|{c[3]}|{Percent(c[4])}|{c[6]}|{Percent(c[7])}").Order());
    }

    [Fact]
    public void DivisionWithoutPrimaryAnswersCountsNothingWhenSecondaryEvaluationsAreExcluded()
    {
        var survey = MakeSurvey();
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        var setup = Setup(browser, survey, survey.Empty);

        var withSecondary = Rows(Run(browser, setup, new[] { survey.Rank }).Find("tblAnswerData"));
        var primaryOnly = Run(browser, setup, new[] { survey.Rank }, excludeSecondary: "true");

        Assert.Contains($"{survey.Empty}|Yes|1|100.00%|3|75.00%", withSecondary);
        Assert.Equal(new[]
        {
            "rank-YourrankSelectAll|SelectChildren|DeselectAll", $"Division|Answer|#|%|{survey.DepartmentName}#|{survey.DepartmentName}%",
            $"{survey.Empty}|Yes|0|0.00%|2|0.00%", $"{survey.Empty}|No|0|0.00%|1|0.00%",
        }, Rows(primaryOnly.Find("tblAnswerData")));
        Assert.DoesNotContain(primaryOnly.Find("tblAnswerData").Descendants("tr"), tr => tr.GetAttributeValue("class", "") == "response");
    }
}

/// <summary>The quantifiable questions report with the Galrovia plugins (their administration plugin and its queries).</summary>
[Trait("Run", "Galrovia")]
public class QuantifiableQuestionsReportGalroviaTests : QuantifiableQuestionsReportTests
{
}
