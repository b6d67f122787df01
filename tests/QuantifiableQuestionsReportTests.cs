/*
 * Checks the quantifiable questions setup page and report end to end. MakeSurvey writes one
 * department's divisions, evaluation, questions and responses straight into the database. Setup
 * and Run drive the setup page and build the report address from its chosen values. Rows, RowText
 * and AnswersWithResponses flatten the report's table into "|"-joined strings with whitespace
 * removed. WorkbookRows and ExportIds bring the Excel and CV exports into the same form so they
 * can be compared with the table. Each fact builds its own survey, signs in as the administrator,
 * and posts its Run, Submit or PostBack from a page it has already loaded.
 */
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
    /// <summary>
    /// Evaluation year given to ReportData.Evaluation for every survey built here.
    /// </summary>
    private const int Year = 2063;

    /// <summary>
    /// Ids and names of one built survey, filled by MakeSurvey and read by the facts and by Setup.
    /// </summary>
    private class Survey
    {
        public int Department, Evaluation, Rank, Activities, Committees, Title;
        /// <summary>
        /// First, Second and Empty are division names and the keys of Divisions; FirstLogin and
        /// OtherLogin are the logins the facts look for in response rows and workbook names.
        /// </summary>
        public string DepartmentName, First, Second, Empty, FirstLogin, OtherLogin;
        /// <summary>
        /// Primary response of the FirstLogin member, answered Yes and Research; it is the one
        /// response the CV fact attaches a file to.
        /// </summary>
        public int FirstResponse;
        /// <summary>
        /// Division name to the id made for it in MakeSurvey; Setup and Member look divisions up
        /// here.
        /// </summary>
        public Dictionary<string, int> Divisions = new();
    }

    /// <summary>
    /// A department with divisions First, Second and Empty and an evaluation asking "rank" (a dropdown: Yes, No),
    /// "activities" (checkboxes: Research, Clinical), "committees" (a checked paragraph) and "title" (a text, no
    /// quantifiable question). First: two completed
    /// responses (Yes, Research; No) and one not submitted (Yes); Second: one completed (Yes, Research).
    /// Empty: only a secondary response (Yes) of a member of First.
    /// </summary>
    private static Survey MakeSurvey()
    {
        var token = Db.NewLogin("Qq");
        // The token prefixes all three division names, and the -A, -B and -C suffixes keep each
        // division's rows apart in the expected strings.
        var survey = new Survey { Department = ReportData.Department(), First = token + "-A", Second = token + "-B", Empty = token + "-C" };
        // The department's name labels the parent count and percent columns in the report's
        // header, as in "{name}#".
        survey.DepartmentName = (string)Db.Scalar("SELECT Name FROM Departments WHERE Id = @Department", new { survey.Department });
        foreach (var name in new[] { survey.First, survey.Second, survey.Empty })
            survey.Divisions[name] = ReportData.Division(survey.Department, name);
        survey.Evaluation = ReportData.Evaluation(survey.Department, Year);
        // Each FormObject is a question of the evaluation; RowText removes the spaces from its
        // labelText, which follows the question name in the report's first row, as in
        // "rank-Yourrank".
        survey.Rank = ReportData.FormObject(survey.Evaluation, "DropDownObject", "rank", "{ \"labelText\": \"Your rank\" }");
        int rankField = ReportData.FormField(survey.Rank, "DropDownField", 0, "{ \"width\": 100 }");
        // The dropdown's choices are the rank answers of the report: Yes at position 0, then No at
        // position 1, listed in that order under each division.
        foreach (var (text, position) in new[] { ("Yes", 0), ("No", 1) })
            Db.Insert("INSERT INTO Choices (FieldId, Text, Position, Active) VALUES (@rankField, @text, @position, 1)", new { rankField, text, position });
        survey.Activities = ReportData.FormObject(survey.Evaluation, "CheckboxesObject", "activities", "{ \"labelText\": \"Your activities\" }");
        // Each checkbox field is one answer of the activities question; Answer fills both fields
        // for a response or neither.
        int research = ReportData.FormField(survey.Activities, "CheckboxField", 0, "{ \"labelText\": \"Research\" }");
        int clinical = ReportData.FormField(survey.Activities, "CheckboxField", 1, "{ \"labelText\": \"Clinical\" }");
        survey.Committees = ReportData.FormObject(survey.Evaluation, "CheckedParagraphObject", "committees", "{ \"labelText\": \"Your committees\" }");
        // The checked paragraph pairs a checkbox with a text area. It is offered on the setup
        // page, but no response answers it.
        ReportData.FormField(survey.Committees, "CheckboxField", 0, "{ \"labelText\": \"I served\" }", "checkbox");
        ReportData.FormField(survey.Committees, "TextAreaField", 1, "{ \"width\": 300, \"height\": 50 }", "textarea");
        // A single-line text question, which the setup page must not offer.
        survey.Title = ReportData.FormObject(survey.Evaluation, "SingleLineTextObject", "title", "{ \"labelText\": \"Your title\" }");
        ReportData.FormField(survey.Title, "TextBoxField", 0, "{ \"width\": 100 }");

        // Adds a Faculty user of the department in the named division, with a new login unless one
        // is given; the division is a name looked up in Divisions.
        int Member(string division, string login = null) =>
            Db.User(login ?? Db.NewLogin("qq"), "Faculty", departmentId: survey.Department, divisionId: survey.Divisions[division]);
        // Stores the rank choice. With researchAnswer set it also stores Research as given and
        // Clinical as false. With null the response has no activities answer but still counts in
        // the activities percentages: First has Research 1 of its 2 responses, 50.00%.
        void Answer(int response, string rank, bool? researchAnswer)
        {
            ReportData.Value(response, survey.Rank, rankField, rank);
            if (researchAnswer.HasValue)
            {
                ReportData.Value(response, survey.Activities, research, boolValue: researchAnswer);
                ReportData.Value(response, survey.Activities, clinical, boolValue: false);
            }
        }
        survey.FirstLogin = Db.NewLogin("qq");
        survey.OtherLogin = Db.NewLogin("qq");
        // This member answers twice: here with a primary response in First, and later with a
        // secondary response counted under Empty.
        int first = Member(survey.First, survey.FirstLogin);
        survey.FirstResponse = ReportData.Response(survey.Evaluation, first);
        Answer(survey.FirstResponse, "Yes", true);
        Answer(ReportData.Response(survey.Evaluation, Member(survey.First, survey.OtherLogin)), "No", null);
        // A Not Started response is left out of the counts: First shows Yes 1 and No 1 even though
        // this member also chose Yes.
        Answer(ReportData.Response(survey.Evaluation, Member(survey.First), status: "Not Started"), "Yes", null);
        Answer(ReportData.Response(survey.Evaluation, Member(survey.Second)), "Yes", true);
        // The Secondary response below is counted under Empty, this member's secondary division,
        // although Empty has no member of its own.
        Db.Execute("UPDATE Users SET SecondaryDivisionId = @empty WHERE Id = @first", new { empty = survey.Divisions[survey.Empty], first });
        // Counted rank answers across the department: Yes from First, from Second and from this
        // secondary response, and No from First's other member. The department therefore shows Yes
        // 3 of 4 (75.00%) and No 1 (25.00%).
        Answer(ReportData.Response(survey.Evaluation, first, "Secondary"), "Yes", null);
        return survey;
    }

    /// <summary>The setup page with the survey's department chosen (a postback, as the list does), and a division if given.</summary>
    private static Page Setup(Browser browser, Survey survey, string division = null)
    {
        // Posts back ddlDepartment as the list does on change; the page that returns has the
        // survey's evaluation selected in ddlYear. A division is then chosen with a second
        // postback on that page.
        var page = browser.Get("Admin/Reports/QuantifiableQuestionsSetup.aspx")
            .PostBack("ddlDepartment", "", new() { ["ddlDepartment"] = survey.Department.ToString() });
        return division == null ? page : page.PostBack("ddlDivision", "", new() { ["ddlDivision"] = survey.Divisions[division].ToString() });
    }

    /// <summary>Runs the report as the setup page's Run button does: the ticked questions' ids and the chosen filters in the address.</summary>
    private static Page Run(Browser browser, Page setup, int[] questionIds, string excludeSecondary = "false")
    {
        // Reads a control's posted value by the form name NameOf gives when the page has the
        // control, otherwise by the id itself. A missing value becomes empty, so an absent
        // ddlSubdivision sends "subdivisionId=" with nothing after it.
        string Selected(string id) => setup.FormValues().FirstOrDefault(v => v.Key == (setup.Find(id) == null ? id : setup.NameOf(id))).Value ?? "";
        // showFreeText is always false here. formObjectIds is the ticked question ids joined by
        // commas.
        return browser.Get("Admin/Reports/QuantifiableQuestions.aspx?departmentId=" + Selected("ddlDepartment") + "&divisionId=" + Selected("ddlDivision") +
            "&subdivisionId=" + Selected("ddlSubdivision") + "&evaluationId=" + Selected("ddlYear") + "&excludeSecondary=" + excludeSecondary +
            "&showFreeText=false&formObjectIds=" + string.Join(",", questionIds));
    }

    /// <summary>The question, header and answer rows (or every row) of the report's table: its cells' texts joined by "|"
    /// (the bar graph cell left out).</summary>
    private static List<string> Rows(HtmlAgilityPack.HtmlNode table, bool every = false) =>
        table.Descendants("tr").Where(tr => every || tr.GetAttributeValue("class", "") is "questionText" or "answer" || tr.GetAttributeValue("class", "").StartsWith("level"))
            .Select(RowText).ToList();

    /// <summary>
    /// Joins td cells first and th cells after them (not interleaved in page order) and skips the
    /// fifth cell (index 4). It decodes entities and strips every whitespace character, so "Your
    /// rank" reads "Yourrank". A header of Division, Answer, #, %, graph, parent #, parent % reads
    /// as six fields.
    /// </summary>
    private static string RowText(HtmlAgilityPack.HtmlNode tr) =>
        string.Join("|", tr.Elements("td").Concat(tr.Elements("th")).Where((cell, i) => i != 4)
            .Select(cell => System.Text.RegularExpressions.Regex.Replace(HtmlAgilityPack.HtmlEntity.DeEntitize(cell.InnerText), @"\s+", "")));

    [Fact]
    public void SetupListsTheQuantifiableQuestionsAndTheChoiceDecidesWhatTheReportShows()
    {
        // Both Runs are posted from the same setup page, so they share its department and
        // evaluation and differ only in the ticked question.
        var survey = MakeSurvey();
        var browser = new Browser();
        browser.SignIn("admin", "admin");

        var setup = Setup(browser, survey);
        var rank = Run(browser, setup, new[] { survey.Rank });
        var activities = Run(browser, setup, new[] { survey.Activities });

        Assert.Equal(survey.Evaluation.ToString(), setup.Find("ddlYear").Descendants("option").Single(o => o.Attributes.Contains("selected")).GetAttributeValue("value", ""));
        // The tick boxes (class select-one) carry question ids in data-id. Exactly the dropdown,
        // checkboxes and checked paragraph questions must be offered; both sides are sorted before
        // comparing.
        Assert.Equal(new[] { survey.Rank, survey.Activities, survey.Committees }.Select(id => id.ToString()).Order(),
            setup.Document.DocumentNode.Descendants("input").Where(i => i.GetAttributeValue("class", "") == "select-one").Select(i => i.GetAttributeValue("data-id", "")).Order());
        Assert.Contains("rank DropDown", setup.Text);
        Assert.Contains("activities Checkboxes", setup.Text);
        Assert.Contains("committees CheckedParagraph", setup.Text);
        Assert.DoesNotContain("title", setup.Text);
        // Every division's answers get their own header row, whose last two columns are labelled
        // with the department's name.
        string header(string parent) => $"Division|Answer|#|%|{parent}#|{parent}%";
        // Division counts are over that division's counted responses. First has 1 Yes and 1 No of
        // 2 (50.00% each); Second and Empty have 1 Yes of 1 (100.00%). A division with no No
        // answer still lists No with 0 and 0.00%. The department columns repeat on every
        // division's rows.
        Assert.Equal(new[]
        {
            "rank-YourrankSelectAll|SelectChildren|DeselectAll",
            header(survey.DepartmentName), $"{survey.First}|Yes|1|50.00%|3|75.00%", $"{survey.First}|No|1|50.00%|1|25.00%",
            header(survey.DepartmentName), $"{survey.Second}|Yes|1|100.00%|3|75.00%", $"{survey.Second}|No|0|0.00%|1|25.00%",
            header(survey.DepartmentName), $"{survey.Empty}|Yes|1|100.00%|3|75.00%", $"{survey.Empty}|No|0|0.00%|1|25.00%",
        }, Rows(rank.Find("tblAnswerData")));
        var activityRows = Rows(activities.Find("tblAnswerData"));
        Assert.StartsWith("activities-Youractivities", activityRows[0]);
        // Research is ticked in First's and Second's primary responses: 2 of the department's 4
        // counted responses (50.00%), and 1 of First's 2.
        Assert.Contains($"{survey.First}|Research|1|50.00%|2|50.00%", activityRows);
        // A choice that nobody ticked is still listed, with zero counts.
        Assert.Contains($"{survey.Second}|Clinical|0|0.00%|0|0.00%", activityRows);
        Assert.DoesNotContain(activityRows, r => r.StartsWith("rank"));
    }

    /// <summary>
    /// Parses a workbook percent cell with the invariant culture and writes it the way the table
    /// does, e.g. 75 becomes "75.00%". A cell that is not a number makes double.Parse throw.
    /// </summary>
    private static string Percent(string value) => double.Parse(value, System.Globalization.CultureInfo.InvariantCulture).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "%";

    /// <summary>The report's answer rows (division, answer, counts) each with the response rows below it, in the
    /// workbook's order of columns: question|answer|department count|%|division count|%|name (login).</summary>
    private static List<string> AnswersWithResponses(Page report)
    {
        var list = new List<string>();
        // Holds the cells of the latest answer row. A response row met before any answer row would
        // find it null.
        string[] answer = null;
        foreach (var tr in report.Find("tblAnswerData").Descendants("tr"))
        {
            var text = RowText(tr);
            // Each response row is written together with the answer row above it. The question
            // text is fixed to the rank question's, so this suits rank-only reports. The cells are
            // reordered to department count and percent, then division count and percent, to match
            // WorkbookRows.
            if (tr.GetAttributeValue("class", "") == "answer") answer = text.Split('|');
            else if (tr.GetAttributeValue("class", "") == "response")
                list.Add($"rank-Yourrank|{answer[1]}|{answer[4]}|{answer[5]}|{answer[2]}|{answer[3]}|{text}");
        }
        return list;
    }

    /// <summary>The workbook's rows, in the same form.</summary>
    private static List<string> WorkbookRows(Page workbook)
    {
        // The Excel export comes as an attachment with this file name.
        Assert.Equal("Quantifiable-Questions-Report.xlsx", workbook.Response.Content.Headers.ContentDisposition?.FileName);
        using var book = new XLWorkbook(new MemoryStream(workbook.Body));
        // Reads the first 14 columns of every used row of the Responses sheet as strings; row 0 is
        // the header, checked next.
        var cells = book.Worksheet("Responses").RowsUsed().Select(r => Enumerable.Range(1, 14).Select(i => r.Cell(i).GetString()).ToArray()).ToList();
        Assert.Equal(new[] { "Question", "Answer", "Department", "Department Count", "Department Percent", "Division", "Division Count",
            "Division Percent", "Subdivision", "Subdivision Count", "Subdivision Percent", "Name", "Login", "Email" }, cells[0]);
        // Keeps question, answer, department count and percent, division count and percent, and
        // the name with its login in brackets. The department, division, subdivision and email
        // columns are dropped. Spaces are removed from question and name, as RowText does.
        return cells.Skip(1).Select(c => $"{c[0].Replace(" ", "")}|{c[1]}|{c[3]}|{Percent(c[4])}|{c[6]}|{Percent(c[7])}|{c[11].Replace(" ", "")}({c[12]})").ToList();
    }

    /// <summary>The ids the Export button's script sends: of every response row ("All responses") or of the ticked ones.</summary>
    private static string ExportIds(Page report, Func<HtmlAgilityPack.HtmlNode, bool> ticked) =>
        string.Join(",", report.Find("tblAnswerData").Descendants("tr")
            .Where(tr => tr.GetAttributeValue("class", "") == "response" && ticked(tr)).Select(tr => tr.GetAttributeValue("data-id", "")));

    [Fact]
    public void ExportsHoldTheRowsOfTheReport()
    {
        var survey = MakeSurvey();
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        // Only the rank question is run, which AnswersWithResponses assumes.
        var report = Run(browser, Setup(browser, survey), new[] { survey.Rank });

        // The Export link's href is a __doPostBack call. The regex takes its first argument, the
        // event target, and posting that back returns the table export.
        var link = HtmlAgilityPack.HtmlEntity.DeEntitize(report.Find("lbExport").GetAttributeValue("href", ""));
        var table = report.PostBack(System.Text.RegularExpressions.Regex.Match(link, @"__doPostBack\('([^']+)'").Groups[1].Value);
        // Sends the id of every response row in hfExportIds, as the script does for "All
        // responses".
        var workbook = report.Submit("btnExportExcel", new() { ["hfExportIds"] = ExportIds(report, tr => true) });

        var tableDocument = new HtmlAgilityPack.HtmlDocument();
        // The table export is HTML under an .xls name. Its first table must hold the same rows as
        // the report's table, every row included.
        tableDocument.LoadHtml(table.Html);
        Assert.Equal("Export.xls", table.Response.Content.Headers.ContentDisposition?.FileName);
        Assert.Equal(Rows(report.Find("tblAnswerData"), true), Rows(tableDocument.DocumentNode.Element("table"), true));
        var answers = AnswersWithResponses(report);
        // Four response rows: First's two completed responses, Second's, and the secondary one
        // under Empty. The Not Started response has no row.
        Assert.Equal(4, answers.Count);
        // The first member's primary response: department Yes 3 (75.00%), First Yes 1 (50.00%).
        // Its name cell reads "login, Test" before the spaces are removed.
        Assert.Contains($"rank-Yourrank|Yes|3|75.00%|1|50.00%|{survey.FirstLogin},Test({survey.FirstLogin})", answers);
        // Both lists are sorted, since the order of the workbook's rows is not compared.
        Assert.Equal(answers.Order(), WorkbookRows(workbook).Order());
    }

    [Fact]
    public void OnlyTheSelectedResponsesAreExportedWithTheirCvs()
    {
        var survey = MakeSurvey();
        // Sixteen random bytes serve as the CV's content; the zip entry must give them back
        // unchanged.
        var cv = Guid.NewGuid().ToByteArray();
        Db.Execute(@"INSERT INTO CvFiles (ResponseId, Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt)
                     VALUES (@FirstResponse, 'cv.pdf', '.pdf', 'application/pdf', @size, @cv, GETDATE(), GETDATE())", new { survey.FirstResponse, size = cv.Length, cv });
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        var report = Run(browser, Setup(browser, survey), new[] { survey.Rank });
        // the first member's primary response and a response without a CV ticked
        var selected = ExportIds(report, tr => tr.GetAttributeValue("data-id", "") == survey.FirstResponse.ToString() || tr.InnerText.Contains(survey.OtherLogin));

        // The first member also has a secondary response. Matching on FirstResponse's data-id
        // ticks only the primary one, so just two ids are sent.
        var workbook = WorkbookRows(report.Submit("btnExportExcel", new() { ["hfExportIds"] = selected }));
        var cvs = report.Submit("btnExportCVs", new() { ["hfExportIds"] = selected });

        Assert.Equal(2, selected.Split(',').Length);
        // Field 6 holds "login,Test(login)", and the part before the comma is the login.
        Assert.Equal(new[] { survey.FirstLogin, survey.OtherLogin }.Order(), workbook.Select(r => r.Split('|')[6].Split(',')[0]).Order());
        Assert.Equal("application/zip", cvs.Response.Content.Headers.ContentType?.MediaType);
        using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(cvs.Body));
        // Only the first member's response has a CV, so the selected response without one adds no
        // entry.
        var entry = Assert.Single(zip.Entries);
        Assert.Equal("cv.pdf", entry.FullName);
        using var data = new MemoryStream();
        entry.Open().CopyTo(data);
        Assert.Equal(cv, data.ToArray());
    }

    [Fact]
    public void DivisionWithoutPrimaryAnswersCountsNothingWhenSecondaryEvaluationsAreExcluded()
    {
        var survey = MakeSurvey();
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        // The division filter limits the report to Empty's rows.
        var setup = Setup(browser, survey, survey.Empty);

        var withSecondary = Rows(Run(browser, setup, new[] { survey.Rank }).Find("tblAnswerData"));
        var primaryOnly = Run(browser, setup, new[] { survey.Rank }, excludeSecondary: "true");

        // With secondary responses included, Empty counts the first member's secondary Yes.
        Assert.Contains($"{survey.Empty}|Yes|1|100.00%|3|75.00%", withSecondary);
        // Without secondary responses Empty has no counted response, so both of its counts are 0.
        // The department's Yes falls from 3 to 2, while No stays at 1.
        Assert.Equal(new[]
        {
            "rank-YourrankSelectAll|SelectChildren|DeselectAll", $"Division|Answer|#|%|{survey.DepartmentName}#|{survey.DepartmentName}%",
            $"{survey.Empty}|Yes|0|0.00%|2|0.00%", $"{survey.Empty}|No|0|0.00%|1|0.00%",
        }, Rows(primaryOnly.Find("tblAnswerData")));
        // Empty lists no response rows at all.
        Assert.DoesNotContain(primaryOnly.Find("tblAnswerData").Descendants("tr"), tr => tr.GetAttributeValue("class", "") == "response");
    }
}

/// <summary>The quantifiable questions report with the Galrovia plugins (their administration plugin and its queries).</summary>
[Trait("Run", "Galrovia")]
public class QuantifiableQuestionsReportGalroviaTests : QuantifiableQuestionsReportTests
{
}
