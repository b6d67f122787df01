/*
 * Checks the administration reports on data made by the test itself. Departments, divisions,
 * users, evaluations, workflows and responses are inserted straight into the database by small
 * helpers. Each report then runs through a signed-in Browser, and the test reads its HTML table,
 * JSON answer, Excel workbook or zip archive. Progress and Answers build the two shared fixtures:
 * responses that stand at each workflow step, and responses that hold chosen form values. Report
 * pages are driven as a user would drive them, posting back drop-downs with Choose before running
 * or exporting. Sign-in goes through the virtual SignedIn, which the subclass at the end overrides
 * to sign in by request header, so every test runs again that way.
 */
using System.IO.Compression;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// The reports of Admin/Reports (Home, UserCount, WorkflowProgress, FacultyStatus, CustomReport with the
/// GetCustomReportResults HTTP action, DataExport) with the Partners administration plugin, on data made here.
/// </summary>
public class ReportTests
{
    /// <summary>
    /// The evaluation year for the data made here; the report year filters choose it.
    /// </summary>
    private const int Year = 2043;

    /// <summary>
    /// A fresh text from NewLogin serves as the name, so each call makes a department of its own;
    /// Insert returns the new id.
    /// </summary>
    private static int Department() => Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Dept") });

    private static int Division(int departmentId) =>
        Db.Insert("INSERT INTO Divisions (Name, Active, DepartmentId) VALUES (@name, 1, @departmentId)", new { name = Db.NewLogin("Div"), departmentId });

    private static int Subdivision(int divisionId) =>
        Db.Insert("INSERT INTO Subdivisions (Name, Active, DivisionId) VALUES (@name, 1, @divisionId)", new { name = Db.NewLogin("Sub"), divisionId });

    /// <summary>
    /// Reads a generated name back so that report text can be compared with it; the table name is
    /// concatenated into the SQL, so callers pass only fixed table names.
    /// </summary>
    private static string Name(string table, int id) => (string)Db.Scalar("SELECT Name FROM " + table + " WHERE Id = @id", new { id });

    /// <summary>
    /// Creates only the Evaluations row; tests that need a form with fields use Data.Evaluation
    /// instead.
    /// </summary>
    private static int Evaluation(int departmentId, int year = Year) =>
        Db.Insert("INSERT INTO Evaluations (Year, ReviewType, Status, LastFormScopeUniqueId, DepartmentId) VALUES (@year, 'Full', 'Active', 0, @departmentId)",
            new { year, departmentId });

    /// <summary>The owner's primary workflow: the owner at position 1, then each reviewer.</summary>
    private static void Workflow(int ownerId, params int[] reviewerIds)
    {
        // The owner comes first, e.g. Workflow(7, 8, 9) writes positions 1, 2 and 3 for users 7, 8
        // and 9, all under owner 7; with no reviewers only the owner's step is written.
        var steps = new[] { ownerId }.Concat(reviewerIds).ToArray();
        for (int i = 0; i < steps.Length; i++)
            Db.Execute("INSERT INTO WorkflowSteps (WorkflowType, Position, WorkflowUserId, StepUserId) VALUES ('Primary', @position, @ownerId, @stepUserId)",
                new { position = i + 1, ownerId, stepUserId = steps[i] });
    }

    /// <summary>
    /// WorkflowTask is always Review; a null position, as for the completed response in Progress,
    /// leaves WorkflowPosition empty.
    /// </summary>
    private static int Response(int userId, int evaluationId, string status = "In Progress", int? position = 1) =>
        Db.Insert(@"INSERT INTO Responses (ResponseType, Status, WorkflowPosition, WorkflowTask, EvaluationId, UserId)
                    VALUES ('Primary', @status, @position, 'Review', @evaluationId, @userId)",
            new { status, position, evaluationId, userId });

    /// <summary>Stores a response's value of a field of the form (Data.Evaluation's names): text, a ticked box (true), or
    /// for the drop-down list a choice's text.</summary>
    private static void Value(Data.Form form, int responseId, string field, object value) =>
        Db.Insert(@"INSERT INTO ResponseValues (ResponseId, FieldId, FormObjectId, EvaluationId, BoolValue, ChoiceId, StringValue)
                    VALUES (@responseId, @fieldId, @objectId, @evaluationId, @boolValue, @choiceId, @stringValue)",
            new
            {
                responseId, fieldId = form.Field[field], objectId = ObjectOf(form, field), evaluationId = form.EvaluationId,
                boolValue = value as bool?, choiceId = field == "DropDown" ? form.Choice[(string)value] : (int?)null, stringValue = value as string,
            });

    /// <summary>
    /// The form object a field belongs to, which Value and Answer both send along with the field
    /// id; the int cast fails when FormFields has no row for the field.
    /// </summary>
    private static int ObjectOf(Data.Form form, string field) =>
        (int)Db.Scalar("SELECT ObjectId FROM FormFields WHERE FieldId = @id", new { id = form.Field[field] });

    /// <summary>
    /// Virtual so that the subclass can sign in by header; each call makes a new Browser, so one
    /// test can hold the sessions of several users at once.
    /// </summary>
    protected virtual Browser SignedIn(string login = "admin")
    {
        var browser = new Browser();
        browser.SignIn(login);
        return browser;
    }

    /// <summary>Chooses a value in a drop-down list that posts back on change.</summary>
    private static Page Choose(Page page, string dropDown, object value) =>
        page.PostBack(dropDown, "", new() { [dropDown] = value.ToString() });

    private static IXLWorksheet Sheet(Page download, string name)
    {
        // The test fails here unless the response is an .xlsx workbook, before ClosedXML opens the
        // body.
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", download.Response.Content.Headers.ContentType?.MediaType);
        // ClosedXML's Worksheet(name) throws when the workbook has no sheet of that name.
        return new XLWorkbook(new MemoryStream(download.Body)).Worksheet(name);
    }

    /// <summary>The rows of a worksheet below its header, each as its cells' text by header.</summary>
    private static List<Dictionary<string, string>> Rows(IXLWorksheet sheet)
    {
        // Header texts are paired with their column numbers, so blank header cells are skipped; a
        // repeated header would make ToDictionary throw, which is why the data export rows are
        // read by position with Cells.
        var headers = sheet.Row(1).CellsUsed().Select(c => (c.Address.ColumnNumber, c.GetString())).ToList();
        return sheet.RowsUsed().Skip(1)
            .Select(r => headers.ToDictionary(h => h.Item2, h => r.Cell(h.ColumnNumber).GetString()))
            .ToList();
    }

    /// <summary>The sections of a report table by heading: the heading's count, then the name and count of each row below it,
    /// as "6; Department Chair 1; Smith, John 1".</summary>
    private static Dictionary<string, string> Sections(Page page, string tableId)
    {
        // Entries are keyed by heading text, so a heading that appears twice starts its section
        // again.
        var sections = new Dictionary<string, string>();
        string heading = null;
        foreach (var tr in page.Find(tableId).Descendants("tr"))
        {
            // Cell texts are de-entitized and trimmed, so entities such as &amp; come back as
            // plain characters.
            var cells = tr.Descendants("td").Select(td => HtmlAgilityPack.HtmlEntity.DeEntitize(td.InnerText).Trim()).ToList();
            // A heading row starts a section with its count, and every other row is appended to
            // the current one. The table must open with a heading row, and each row needs at least
            // two cells.
            if (tr.GetAttributeValue("class", "").Contains("sectionHeading")) sections[heading = cells[0]] = cells[1];
            else sections[heading] += "; " + cells[0] + " " + cells[1];
        }
        return sections;
    }

    [Fact]
    public void ReportsMenuShowsTheLinksOfTheUsersType()
    {
        string facultyAdministrator = Db.NewLogin("fa");
        Db.User(facultyAdministrator, "Faculty Administrator");

        var forAdministrator = SignedIn().Get("Admin/Reports/Home.aspx");
        var forFacultyAdministrator = SignedIn(facultyAdministrator).Get("Admin/Reports/Home.aspx");

        // Resolves the href against the page URL to an absolute path, or gives null when the
        // control is not rendered.
        string Link(Page page, string id) => page.Find(id) is { } link ? new Uri(page.Url, link.GetAttributeValue("href", "")).AbsolutePath : null;
        Assert.Equal("/Admin/Reports/UserCount.aspx", Link(forAdministrator, "hlEvaluationCount"));
        Assert.Equal("/Admin/Reports/ClinicalDivisionDashboard.aspx", Link(forAdministrator, "hlClinicalDivisionPicker"));
        // Both user types get these five reports; only the administrator also gets the two links
        // checked below.
        foreach (var report in new[] { "WorkflowProgress", "FacultyStatus", "CustomReport", "OppeIndividual", "OppeGrouped" })
        {
            Assert.Equal("/Admin/Reports/" + report + ".aspx", Link(forAdministrator, "hl" + report));
            Assert.Equal("/Admin/Reports/" + report + ".aspx", Link(forFacultyAdministrator, "hl" + report));
        }
        Assert.Null(Link(forFacultyAdministrator, "hlEvaluationCount"));
        Assert.Null(Link(forFacultyAdministrator, "hlClinicalDivisionPicker"));
    }

    [Fact]
    public void ReportsAreRefusedToOtherUsers()
    {
        int department = Department();
        string faculty = Db.NewLogin("fac");
        Db.User(faculty, "Faculty", departmentId: department, primaryDelegateId: Db.User(Db.NewLogin("chair"), "Department Chair", departmentId: department));
        var browser = SignedIn(faculty);

        // each report sends them to the administration home, which refuses them
        foreach (var report in new[] { "UserCount", "WorkflowProgress", "FacultyStatus", "CustomReport", "DataExport" })
            Assert.Contains("You do not have permission to view this page.", browser.Get("Admin/Reports/" + report + ".aspx").Text);
    }

    [Fact]
    public void UserCountCountsTheUsersOfEachDepartmentDivisionAndSubdivision()
    {
        // One department with two divisions, the second of which holds a subdivision.
        int department = Department(), first = Division(department), second = Division(department), subdivision = Subdivision(second);
        string chair = Db.NewLogin("Chair"), faculty = Db.NewLogin("Fac");
        Db.User(chair, "Department Chair", departmentId: department);
        Db.User(Db.NewLogin("chief"), "Division Chief", departmentId: department, divisionId: first);
        Db.User(faculty, "Faculty", departmentId: department, divisionId: first);
        // Two members share the Fac prefix, so the report may list them in either order.
        Db.User(Db.NewLogin("Fac"), "Faculty", departmentId: department, divisionId: first);
        string other = Db.NewLogin("fac"), inSubdivision = Db.NewLogin("fac");
        Db.User(other, "Faculty", departmentId: department, divisionId: second);
        Db.User(inSubdivision, "Faculty", departmentId: department, divisionId: second, subdivisionId: subdivision);

        // Choose posts the drop-down back with an empty event argument and the chosen value, and
        // returns the new page for the next step.
        var page = Choose(SignedIn().Get("Admin/Reports/UserCount.aspx"), "ddlDepartment", department);
        // ddlShowUsers=Yes adds a row for each user after their role's count; these are the rows
        // Sections joins.
        var report = page.Submit("btnRun", new() { ["ddlShowUsers"] = "Yes" });

        var sections = Sections(report, "tblUserCounts");
        // The table holds exactly one section for each of the four units.
        Assert.Equal(new[] { Name("Departments", department), Name("Divisions", first), Name("Divisions", second), Name("Subdivisions", subdivision) }.Order(),
            sections.Keys.Order());
        // The department's 6 counts everyone below it: the chair, the chief, the two Fac members
        // of the first division and the two members of the second. Its own rows list only the
        // Department Chair role, and every user's first name is Test.
        Assert.Equal("6; Department Chair 1; " + chair + ", Test 1", sections[Name("Departments", department)]);
        // The first division counts 3, its chief and two Faculty members; a regex is used because
        // the two Fac logins may come in either order, and Contains pins one of them.
        Assert.Matches("^3; Division Chief 1; chief\\w+, Test 1; Faculty 2; Fac\\w+, Test 1; Fac\\w+, Test 1$", sections[Name("Divisions", first)]);
        Assert.Contains(faculty + ", Test 1", sections[Name("Divisions", first)]);
        // The second division counts both of its members, including the one in its subdivision,
        // while the subdivision section counts only that one.
        Assert.Equal("2; Division Chief 0; Faculty 1; " + other + ", Test 1", sections[Name("Divisions", second)]);
        Assert.Equal("1; Subdivision Chief 0; Faculty 1; " + inSubdivision + ", Test 1", sections[Name("Subdivisions", subdivision)]);
    }

    [Fact]
    public void UserCountCountsSecondaryAppointmentsUnlessExcluded()
    {
        int department = Department(), first = Division(department), second = Division(department);
        int member = Db.User(Db.NewLogin("fac"), "Faculty", departmentId: department, divisionId: first);
        // The member's primary division is the first one, so the second division holds them only
        // as a secondary appointment.
        Db.Execute("UPDATE Users SET SecondaryDivisionId = @second WHERE Id = @member", new { second, member });

        var page = Choose(SignedIn().Get("Admin/Reports/UserCount.aspx"), "ddlDepartment", department);
        // The division is chosen on the page returned by the department's postback.
        page = Choose(page, "ddlDivision", second);
        var withSecondary = page.Submit("btnRun", new() { ["ddlExcludeSecondary"] = "No" });
        // Both runs start from the same page and differ only in ddlExcludeSecondary; without
        // ddlShowUsers no name rows follow the counts.
        var withoutSecondary = page.Submit("btnRun", new() { ["ddlExcludeSecondary"] = "Yes" });

        Assert.Equal("1; Division Chief 0; Faculty 1", Sections(withSecondary, "tblUserCounts")[Name("Divisions", second)]);
        Assert.Equal("0; Division Chief 0; Faculty 0", Sections(withoutSecondary, "tblUserCounts")[Name("Divisions", second)]);
    }

    /// <summary>A department with one division, its chair and chief, and faculty whose responses stand at each step of
    /// their workflow (member, delegate, division chief, department chair).</summary>
    private class Progress
    {
        /// <summary>
        /// Filled by the constructor; At maps each step name, such as At Delegate, to that member's
        /// response id and to their name as the reports show it.
        /// </summary>
        public int DepartmentId, DivisionId, EvaluationId;
        public Dictionary<string, (int Response, string Name)> At = new();

        public Progress(int year = Year)
        {
            DepartmentId = Department();
            DivisionId = Division(DepartmentId);
            EvaluationId = Evaluation(DepartmentId, year);
            int chair = Db.User(Db.NewLogin("chair"), "Department Chair", departmentId: DepartmentId);
            int chief = Db.User(Db.NewLogin("chief"), "Division Chief", departmentId: DepartmentId, divisionId: DivisionId, primaryDelegateId: chair);
            // The members' delegate is itself a faculty member, whose own delegate is the chief.
            int delegateId = Db.User(Db.NewLogin("del"), "Faculty", departmentId: DepartmentId, divisionId: DivisionId, primaryDelegateId: chief);
            // Each tuple is (WorkflowPosition, Status, step used for the name): six members, one
            // for each report step, and the completed one has no position.
            foreach (var (position, status, step) in new (int?, string, int)[]
                { (1, "Not Started", 1), (1, "In Progress", 1), (2, "In Progress", 2), (3, "In Progress", 3), (4, "In Progress", 4), (null, "Completed", 0) })
            {
                string login = Db.NewLogin("Fac");
                int member = Db.User(login, "Faculty", departmentId: DepartmentId, divisionId: DivisionId, primaryDelegateId: delegateId);
                // Positions 1 to 4 are the member, the delegate, the chief and the chair, so
                // position 3 means the response waits at the division chief.
                Workflow(member, delegateId, chief, chair);
                // Names the step as the WorkflowProgress report does, e.g. (3, In Progress, 3)
                // gives At Division Chief and (1, In Progress, 1) gives Started.
                string name = status == "Completed" ? "Completed" : step switch
                {
                    1 => status == "Not Started" ? "Not Started" : "Started",
                    2 => "At Delegate", 3 => "At Division Chief", _ => "At Department Chair",
                };
                // The name takes the reports' Last, First form; the login is the last name and
                // Test the first, as the data export's name columns show.
                At[name] = (Response(member, EvaluationId, status, position), login + ", Test");
            }
        }
    }

    /// <summary>The WorkflowProgress table: each response row's name under the step row above it.</summary>
    private static Dictionary<string, List<string>> ResponsesByStep(Page page)
    {
        var steps = new Dictionary<string, List<string>>();
        List<string> current = null;
        foreach (var row in page.Find("tblResponseCounts").Descendants("tr"))
        {
            // data-type tells the kinds of rows apart; department and division rows are neither
            // step nor response, so they are skipped.
            var type = row.GetAttributeValue("data-type", "");
            // A step row starts a new list keyed by its label, and the response rows that follow
            // fill it; a response row before any step would meet a null list.
            if (type == "step") steps[row.Descendants("label").First().InnerText] = current = new List<string>();
            if (type == "response") current.Add(HtmlAgilityPack.HtmlEntity.DeEntitize(row.Descendants("label").First().InnerText));
        }
        return steps;
    }

    private Page WorkflowProgress(Progress progress) =>
        Choose(Choose(SignedIn().Get("Admin/Reports/WorkflowProgress.aspx"), "ddlYear", Year), "ddlDepartment", progress.DepartmentId);

    [Fact]
    public void WorkflowProgressShowsTheStepEachResponseIsAt()
    {
        var progress = new Progress();
        // A member with no division: counted in the department total, yet the Single checks below
        // show that no step lists them.
        int memberWithoutDivision = Db.User(Db.NewLogin("Fac"), "Faculty", departmentId: progress.DepartmentId);
        Response(memberWithoutDivision, progress.EvaluationId, "Not Started");

        var page = WorkflowProgress(progress);

        var steps = ResponsesByStep(page);
        // The keys are compared in order, so the report must list the steps in this order.
        Assert.Equal(new[] { "Not Started", "Started", "At Delegate", "At Division Chief", "At Department Chair", "Completed" }, steps.Keys);
        foreach (var (step, at) in progress.At)
            Assert.StartsWith(at.Name + " - ", Assert.Single(steps[step]));
        // Response rows carry their response id in data-id.
        Assert.Contains(progress.At["At Delegate"].Response.ToString(), page.Find("tblResponseCounts").Descendants("tr")
            .Select(r => r.GetAttributeValue("data-id", "")));
        // 7 is the six Progress members plus the member with no division.
        Assert.Equal("7", page.Find("tblResponseCounts").SelectSingleNode(".//tr[@data-type='department']/td[@class='count']").InnerText);
    }

    [Fact]
    public void WorkflowProgressExportsTheChosenResponsesToExcel()
    {
        var progress = new Progress();
        var page = WorkflowProgress(progress);

        // The hidden field takes the chosen response ids separated by commas, and only those two
        // responses are exported.
        var download = page.Submit("btnExportExcel", new() { ["hfExportIds"] = progress.At["Not Started"].Response + "," + progress.At["At Division Chief"].Response });

        var rows = Rows(Sheet(download, "Responses"));
        // The rows are put with Not Started first before comparing, because the order of the sheet
        // is not asserted.
        Assert.Equal(new[] { (progress.At["Not Started"].Name, "Not Started"), (progress.At["At Division Chief"].Name, "At Division Chief") },
            rows.Select(r => (r["Name"], r["Step"])).OrderBy(r => r.Item2 == "Not Started" ? 0 : 1));
        Assert.All(rows, r => Assert.Equal(Name("Divisions", progress.DivisionId), r["Division"]));
    }

    [Fact]
    public void WorkflowProgressDownloadsTheCVsOfTheChosenResponses()
    {
        var progress = new Progress();
        var cv = Guid.NewGuid().ToByteArray();
        // Only the Started response gets a CV, stored straight in CvFiles.
        Db.Execute(@"INSERT INTO CvFiles (ResponseId, Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt)
                     VALUES (@id, 'cv.pdf', '.pdf', 'application/pdf', @size, @cv, GETDATE(), GETDATE())",
            new { id = progress.At["Started"].Response, size = cv.Length, cv });
        var page = WorkflowProgress(progress);

        // The Completed response is chosen as well but has no CV, so the archive holds a single
        // entry named after the stored file name.
        var download = page.Submit("btnExportCVs", new() { ["hfExportIds"] = progress.At["Started"].Response + "," + progress.At["Completed"].Response });

        Assert.Equal("application/zip", download.Response.Content.Headers.ContentType?.MediaType);
        using var zip = new ZipArchive(new MemoryStream(download.Body));
        var entry = Assert.Single(zip.Entries);
        Assert.Equal("cv.pdf", entry.FullName);
        using var data = new MemoryStream();
        entry.Open().CopyTo(data);
        Assert.Equal(cv, data.ToArray());
    }

    private Page FacultyStatus(Progress progress) =>
        Choose(SignedIn().Get("Admin/Reports/FacultyStatus.aspx"), "ddlDepartment", progress.DepartmentId);

    [Fact]
    public void FacultyStatusExportsEachResponsesStatusAndFiltersByStatus()
    {
        var progress = new Progress();
        var page = FacultyStatus(progress);

        // btnRun answers with a workbook rather than a page; the year and the status are posted as
        // form fields, without postbacks.
        var all = Rows(Sheet(page.Submit("btnRun", new() { ["ddlYear"] = Year.ToString(), ["ddlStatus"] = "All" }), "Responses"));
        var notStarted = Rows(Sheet(page.Submit("btnRun", new() { ["ddlYear"] = Year.ToString(), ["ddlStatus"] = "Not Started" }), "Responses"));

        // With All, every Progress response appears once, with its step name, the At key, as its
        // status, e.g. At Delegate.
        Assert.Equal(progress.At.Select(a => (a.Value.Name, a.Key)).OrderBy(x => x.Name), all.Select(r => (r["Name"], r["Status"])).OrderBy(x => x.Item1));
        Assert.Equal(new[] { (progress.At["Not Started"].Name, "Not Started") }, notStarted.Select(r => (r["Name"], r["Status"])));

        // a chosen subdivision leaves out the members of the division's other subdivisions
        var members = new[] { Subdivision(progress.DivisionId), Subdivision(progress.DivisionId) }.Select(subdivision =>
        {
            string login = Db.NewLogin("Fac");
            int member = Db.User(login, "Faculty", departmentId: progress.DepartmentId, divisionId: progress.DivisionId, subdivisionId: subdivision);
            // An owner-only workflow is enough for a Not Started response.
            Workflow(member);
            Response(member, progress.EvaluationId, "Not Started");
            return (Subdivision: subdivision, Name: login + ", Test");
        }).ToArray();
        // Division first, then subdivision; each postback builds on the page the previous one
        // returned.
        var bySubdivision = Choose(Choose(page, "ddlDivision", progress.DivisionId), "ddlSubdivision", members[0].Subdivision);
        var names = Rows(Sheet(bySubdivision.Submit("btnRun", new() { ["ddlYear"] = Year.ToString(), ["ddlStatus"] = "All" }), "Responses")).Select(r => r["Name"]).ToList();
        Assert.Contains(members[0].Name, names);
        Assert.DoesNotContain(members[1].Name, names);
    }

    /// <summary>The faculty of a department with responses to its form, each with the given values.</summary>
    private class Answers
    {
        /// <summary>
        /// Filled by the constructor; Of maps each member label passed in to their response id and
        /// generated login.
        /// </summary>
        public int DepartmentId, FirstDivision, SecondDivision;
        public Data.Form Form;
        public Dictionary<string, (int Response, string Login)> Of = new();

        /// <summary>
        /// Each member tuple gives a label, whether the member sits in the second division, and
        /// (field, value) pairs stored with Value. A member with no pairs has a response but no
        /// stored values. All members are Faculty in one new department and answer a form from
        /// Data.Evaluation for the file's year.
        /// </summary>
        public Answers(params (string Member, bool InSecondDivision, (string Field, object Value)[] Values)[] members)
        {
            DepartmentId = Department();
            FirstDivision = Division(DepartmentId);
            SecondDivision = Division(DepartmentId);
            Form = Data.Evaluation(DepartmentId, Year);
            foreach (var (member, inSecondDivision, values) in members)
            {
                string login = Db.NewLogin(member);
                // The e-mail is built from the login, and the custom report's export shows it.
                int userId = Db.User(login, "Faculty", email: login + "@example.org", departmentId: DepartmentId,
                    divisionId: inSecondDivision ? SecondDivision : FirstDivision);
                int response = Response(userId, Form.EvaluationId);
                foreach (var (field, value) in values) Value(Form, response, field, value);
                Of[member] = (response, login);
            }
        }

        /// <summary>
        /// An Answer condition in the JSON shape the report reads: the form object and field, the
        /// comparison, and the value in the typed slot matching Value. booleanOperator joins this
        /// condition to the next one, and the brackets test depends on that, reading (Checkbox1 OR
        /// DropDown) AND division.
        /// </summary>
        public object Answer(string field, string comparison, object value, bool openBracket = false, bool closeBracket = false, string booleanOperator = "AND") => new
        {
            openBracket, closeBracket, booleanOperator, scope = "Answer", formObjectId = ObjectOf(Form, field),
            fieldIds = new[] { Form.Field[field] }, comparisonOperator = comparison,
            boolValue = value as bool?, choiceId = field == "DropDown" ? Form.Choice[(string)value] : (int?)null, stringValue = value as string,
        };

        /// <summary>Runs the report as the page's script does, through the GetCustomReportResults HTTP action.</summary>
        public List<Dictionary<string, object>> Results(Browser browser, params object[] expressions)
        {
            // Division and subdivision are sent empty and secondary appointments are included, so
            // the whole department is searched.
            var page = browser.Post("HttpActionHandler.aspx", new Dictionary<string, string>
            {
                ["action"] = "GetCustomReportResults", ["departmentId"] = DepartmentId.ToString(), ["divisionId"] = "", ["subdivisionId"] = "",
                ["excludeSecondary"] = "false", ["expressions"] = JsonConvert.SerializeObject(expressions),
            });
            // The handler's body is a JSON array of result objects carrying responseId and
            // userDisplayName.
            return JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(page.Html);
        }

        /// <summary>
        /// Maps each result's responseId back to its member label and sorts the labels; Single
        /// throws for a response this fixture did not make, so a result from another department
        /// fails the test.
        /// </summary>
        public string[] Logins(IEnumerable<Dictionary<string, object>> results) =>
            results.Select(r => Of.Single(o => o.Value.Response == Convert.ToInt32(r["responseId"])).Key).Order().ToArray();
    }

    [Fact]
    public void CustomReportWithOneConditionFindsExactlyTheMatchingResponsesAndExportsThem()
    {
        // The third member has a response but no stored value, so it checks that an empty answer
        // does not match.
        var answers = new Answers(
            ("cardiologist", false, new[] { ("SingleLineText", (object)"Cardiology") }),
            ("surgeon", false, new[] { ("SingleLineText", (object)"Surgery") }),
            ("silent", false, new (string, object)[0]));
        var browser = SignedIn();
        // The expected result has EqualTo with cardio matching the stored Cardiology and neither
        // Surgery nor the member with no value.
        var condition = answers.Answer("SingleLineText", "EqualTo", "cardio");

        var results = answers.Results(browser, condition);
        var page = Choose(browser.Get("Admin/Reports/CustomReport.aspx"), "ddlDepartment", answers.DepartmentId);
        // The export posts the same conditions and the found ids in hidden fields.
        var download = page.Submit("btnExportExcel", new()
        {
            ["hfExportExpressions"] = JsonConvert.SerializeObject(new[] { condition }),
            ["hfExportIds"] = string.Join(",", results.Select(r => r["responseId"])),
        });

        Assert.Equal(new[] { "cardiologist" }, answers.Logins(results));
        var login = answers.Of["cardiologist"].Login;
        // userDisplayName takes the Last, First form of the name.
        Assert.Equal(login + ", Test", results[0]["userDisplayName"]);
        var row = Assert.Single(Rows(Sheet(download, "Responses")));
        // The sheet adds the member's e-mail address beside the name.
        Assert.Equal((login + ", Test", login + "@example.org"), (row["Name"], row["Email"]));
    }

    [Fact]
    public void CustomReportCombinesConditionsWithBracketsAndOperators()
    {
        var answers = new Answers(
            ("researcher", false, new[] { ("Checkbox1", (object)true) }),
            ("clinician", false, new[] { ("Checkbox2", (object)true) }),
            ("professor", false, new[] { ("DropDown", (object)"Professor") }),
            ("instructor", false, new[] { ("DropDown", (object)"Instructor") }),
            ("otherResearcher", true, new[] { ("Checkbox1", (object)true) }));
        var browser = SignedIn();
        // A User-scope condition on the member's primary division, given by id in intValue.
        var inFirstDivision = new { scope = "User", userField = "PrimaryDivision", comparisonOperator = "EqualTo", intValue = answers.FirstDivision, booleanOperator = "AND" };

        // The brackets group the first two conditions, so this reads (Checkbox1 ticked OR
        // Professor) AND first division; otherResearcher is ticked but sits in the second
        // division.
        var researchOrProfessorInFirstDivision = answers.Results(browser,
            answers.Answer("Checkbox1", "EqualTo", true, openBracket: true, booleanOperator: "OR"),
            answers.Answer("DropDown", "EqualTo", "Professor", closeBracket: true),
            inFirstDivision);
        // Only instructor has a drop-down answer other than Professor; members with no drop-down
        // value are not returned.
        var notProfessor = answers.Results(browser, answers.Answer("DropDown", "NotEqualTo", "Professor"));
        var outsideFirstDivision = answers.Results(browser, new { scope = "User", userField = "PrimaryDivision", comparisonOperator = "NotEqualTo", intValue = answers.FirstDivision });

        Assert.Equal(new[] { "professor", "researcher" }, answers.Logins(researchOrProfessorInFirstDivision));
        Assert.Equal(new[] { "instructor" }, answers.Logins(notProfessor));
        Assert.Equal(new[] { "otherResearcher" }, answers.Logins(outsideFirstDivision));
    }

    /// <summary>The columns of the data export of Data.Evaluation's form: the static objects and the e-mail address have none,
    /// a table one per cell.</summary>
    private static readonly string[] ExportColumns =
    {
        "Login", "First Name", "Last Name", "Comments", "Your title", "Your teaching", "Your rank", "Research", "Clinical",
        "Your committees", "Your committees Details", "Your courses", "Your courses", "Your courses", "Your courses", "Your attachment",
    };

    /// <summary>
    /// Reads the first 16 cells of a row by position, blanks included; the four Your courses
    /// columns, one per table cell from Table0 to Table3, rule out a dictionary keyed by header.
    /// </summary>
    private static string[] Cells(IXLRow row) => Enumerable.Range(1, ExportColumns.Length).Select(i => row.Cell(i).GetString()).ToArray();

    [Fact]
    public void DataExportWritesEachResponsesValuesAndCommentsInTheEvaluationsColumns()
    {
        var answers = new Answers(
            ("full", false, new[]
            {
                ("SingleLineText", (object)"Associate professor"), ("EmailAddress", "full@example.org"), ("ParagraphText", "Two courses"),
                ("DropDown", "Professor"), ("Checkbox1", true), ("CheckedParagraphCheckbox", true), ("CheckedParagraphText", "Ethics committee"),
                ("Table0", "Anatomy"), ("Table1", "12"), ("Table2", "Physiology"), ("Table3", "8"), ("FileUpload", "courses.pdf"),
            }),
            ("sparse", false, new[] { ("Checkbox2", (object)true) }));
        // An earlier evaluation adds a second year option, and the assertion below expects this
        // year's evaluation to be preselected.
        Evaluation(answers.DepartmentId, Year - 1);
        string reviewer = Db.NewLogin("rev");
        // A reviewer whose first name is Ann; their name and the comment's time head the Comments
        // cell.
        int reviewerId = Db.User(reviewer, "Division Chief", firstName: "Ann");
        Db.Execute("INSERT INTO Comments (Text, ModifiedOn, ResponseId, UserId) VALUES ('Well done', '2043-05-06 14:30:00', @response, @reviewerId)",
            new { response = answers.Of["full"].Response, reviewerId });

        var page = Choose(SignedIn().Get("Admin/Reports/DataExport.aspx"), "ddlDepartment", answers.DepartmentId);
        Assert.Equal(answers.Form.EvaluationId.ToString(), page.Find("ddlYear").SelectSingleNode("option[@selected]").GetAttributeValue("value", ""));
        // The options of ddlYear carry evaluation ids, not years.
        page = Choose(page, "ddlYear", answers.Form.EvaluationId);
        var download = page.Submit("btnExport");

        // The download is named from the evaluation's year and the department's name.
        Assert.Matches("filename=" + Year + "-" + Name("Departments", answers.DepartmentId) + "\\.xlsx", download.Response.Content.Headers.ContentDisposition?.ToString());
        var sheet = Sheet(download, "Users");
        Assert.Equal(ExportColumns, Cells(sheet.Row(1)));
        var rows = sheet.RowsUsed().Skip(1).ToDictionary(r => r.Cell(1).GetString(), Cells);
        Assert.Equal(2, rows.Count);
        // Last Name holds the login and First Name Test; ticked boxes show X, the unticked
        // Clinical box is empty, and the e-mail answer has no column. The comment cell holds the
        // reviewer's name with the modified time, then the text, each ending in a newline.
        Assert.Equal(new[]
        {
            answers.Of["full"].Login, "Test", answers.Of["full"].Login, reviewer + ", Ann - 05/06/2043 02:30 PM\nWell done\n",
            "Associate professor", "Two courses", "Professor", "X", "", "X", "Ethics committee", "Anatomy", "12", "Physiology", "8", "courses.pdf",
        }, rows[answers.Of["full"].Login]);
        // The sparse member has only the Clinical X and an empty Comments cell.
        Assert.Equal(new[] { answers.Of["sparse"].Login, "Test", answers.Of["sparse"].Login, "", "", "", "", "", "X", "", "", "", "", "", "", "" },
            rows[answers.Of["sparse"].Login]);
    }

    private static string[] DepartmentOptions(Page page) =>
        page.Find("ddlDepartment").Descendants("option").Select(o => o.GetAttributeValue("value", "")).ToArray();

    [Fact]
    public void FacultyAdministratorReportsOnTheAssignedDepartmentOnly()
    {
        var answers = new Answers(("member", false, new[] { ("SingleLineText", (object)"Cardiology") }));
        // A second department exists, so the lists with a single option below show that the others
        // are left out.
        Department();
        string administrator = Db.NewLogin("fa");
        int administratorId = Db.User(administrator, "Faculty Administrator");
        Db.Execute("INSERT INTO AdministratorAssignments (UserId, DepartmentId) VALUES (@administratorId, @department)",
            new { administratorId, department = answers.DepartmentId });
        var browser = SignedIn(administrator);

        // Every report's department list holds only the assigned department.
        foreach (var report in new[] { "UserCount", "WorkflowProgress", "FacultyStatus", "CustomReport", "DataExport" })
            Assert.Equal(new[] { answers.DepartmentId.ToString() }, DepartmentOptions(browser.Get("Admin/Reports/" + report + ".aspx")));
        // No department is chosen here; the only option in the list is used.
        var export = Choose(browser.Get("Admin/Reports/DataExport.aspx"), "ddlYear", answers.Form.EvaluationId).Submit("btnExport");
        var sheet = Sheet(export, "Users");
        Assert.Equal(ExportColumns, Cells(sheet.Row(1)));
        // Column 5 is Your title.
        Assert.Equal("Cardiology", Assert.Single(sheet.RowsUsed().Skip(1)).Cell(5).GetString());

        // An administrator of the other division exports none of this division's responses
        string divisionAdministrator = Db.NewLogin("fa");
        // DivisionId narrows this assignment to the second division, while the only member sits in
        // the first.
        Db.Execute("INSERT INTO AdministratorAssignments (UserId, DepartmentId, DivisionId) VALUES (@id, @department, @division)",
            new { id = Db.User(divisionAdministrator, "Faculty Administrator"), department = answers.DepartmentId, division = answers.SecondDivision });
        var divisionExport = Choose(SignedIn(divisionAdministrator).Get("Admin/Reports/DataExport.aspx"), "ddlYear", answers.Form.EvaluationId).Submit("btnExport");
        // The sheet keeps its header row but has no data rows.
        Assert.Empty(Sheet(divisionExport, "Users").RowsUsed().Skip(1));
    }

    [Fact]
    public void ReportsWithNoMatchingDataAreEmpty()
    {
        // The Answers data gives the custom report a department with a response; the new
        // department beside it has a division and an evaluation but no users and no responses.
        var answers = new Answers(("member", false, new[] { ("SingleLineText", (object)"Cardiology") }));
        int department = Department(), division = Division(department), evaluation = Evaluation(department);
        var browser = SignedIn();

        // btnRun without ddlShowUsers shows the counts only.
        var userCount = Choose(browser.Get("Admin/Reports/UserCount.aspx"), "ddlDepartment", department).Submit("btnRun");
        var progress = Choose(Choose(browser.Get("Admin/Reports/WorkflowProgress.aspx"), "ddlYear", Year), "ddlDepartment", department);
        var status = Choose(browser.Get("Admin/Reports/FacultyStatus.aspx"), "ddlDepartment", department).Submit("btnRun", new() { ["ddlYear"] = Year.ToString() });
        var custom = answers.Results(browser, answers.Answer("SingleLineText", "EqualTo", "Surgery"));
        var export = Choose(Choose(browser.Get("Admin/Reports/DataExport.aspx"), "ddlDepartment", department), "ddlYear", evaluation).Submit("btnExport");

        // Empty units still get their sections, with every role counted as 0.
        Assert.Equal("0; Department Chair 0", Sections(userCount, "tblUserCounts")[Name("Departments", department)]);
        Assert.Equal("0; Division Chief 0; Faculty 0", Sections(userCount, "tblUserCounts")[Name("Divisions", division)]);
        var rows = progress.Find("tblResponseCounts").Descendants("tr").ToList();
        // Only the department and division heading rows remain, with no step rows or response
        // rows.
        Assert.Equal(new[] { "department", "division" }, rows.Where(r => r.GetAttributeValue("class", "").Contains("sectionHeading")).Select(r => r.GetAttributeValue("data-type", "")));
        Assert.DoesNotContain(rows, r => r.GetAttributeValue("data-type", "") == "response");
        Assert.Empty(Rows(Sheet(status, "Responses")));
        Assert.Empty(custom);
        Assert.Empty(Rows(Sheet(export, "Users")));
    }
}

/// <summary>The same reports with the Galrovia plugins (their administration plugin and its queries), whose users
/// sign in here through the front proxy's CT-Remote-User header.</summary>
[Trait("Run", "Galrovia")]
public class ReportGalroviaTests : ReportTests
{
    /// <summary>
    /// Adds the login as a CT-Remote-User header of this browser and loads Login.aspx once, so the
    /// application signs that user in; every test of the base class runs again through this path.
    /// </summary>
    protected override Browser SignedIn(string login = "admin")
    {
        var browser = new Browser();
        browser.Headers.Add("CT-Remote-User", login);
        browser.Get("Login.aspx");
        return browser;
    }
}
