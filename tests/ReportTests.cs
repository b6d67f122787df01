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
    private const int Year = 2043;
    private const string FormObjects = "SelfEvaluation.Domain.Entities.FormObjects.";

    private static int Department() => Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Dept") });

    private static int Division(int departmentId) =>
        Db.Insert("INSERT INTO Divisions (Name, Active, DepartmentId) VALUES (@name, 1, @departmentId)", new { name = Db.NewLogin("Div"), departmentId });

    private static int Subdivision(int divisionId) =>
        Db.Insert("INSERT INTO Subdivisions (Name, Active, DivisionId) VALUES (@name, 1, @divisionId)", new { name = Db.NewLogin("Sub"), divisionId });

    private static string Name(string table, int id) => (string)Db.Scalar("SELECT Name FROM " + table + " WHERE Id = @id", new { id });

    private static int Evaluation(int departmentId, int year = Year) =>
        Db.Insert("INSERT INTO Evaluations (Year, ReviewType, Status, LastFormScopeUniqueId, DepartmentId) VALUES (@year, 'Full', 'Active', 0, @departmentId)",
            new { year, departmentId });

    /// <summary>The owner's primary workflow: the owner at position 1, then each reviewer.</summary>
    private static void Workflow(int ownerId, params int[] reviewerIds)
    {
        var steps = new[] { ownerId }.Concat(reviewerIds).ToArray();
        for (int i = 0; i < steps.Length; i++)
            Db.Execute("INSERT INTO WorkflowSteps (WorkflowType, Position, WorkflowUserId, StepUserId) VALUES ('Primary', @position, @ownerId, @stepUserId)",
                new { position = i + 1, ownerId, stepUserId = steps[i] });
    }

    private static int Response(int userId, int evaluationId, string status = "In Progress", int? position = 1) =>
        Db.Insert(@"INSERT INTO Responses (ResponseType, Status, WorkflowPosition, WorkflowTask, EvaluationId, UserId)
                    VALUES ('Primary', @status, @position, 'Review', @evaluationId, @userId)",
            new { status, position, evaluationId, userId });

    private static Browser SignedIn(string login = "admin")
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
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", download.Response.Content.Headers.ContentType?.MediaType);
        return new XLWorkbook(new MemoryStream(download.Body)).Worksheet(name);
    }

    /// <summary>The rows of a worksheet below its header, each as its cells' text by header.</summary>
    private static List<Dictionary<string, string>> Rows(IXLWorksheet sheet)
    {
        var headers = sheet.Row(1).CellsUsed().Select(c => (c.Address.ColumnNumber, c.GetString())).ToList();
        return sheet.RowsUsed().Skip(1)
            .Select(r => headers.ToDictionary(h => h.Item2, h => r.Cell(h.ColumnNumber).GetString()))
            .ToList();
    }

    /// <summary>The sections of a report table by heading: the heading's count, then the name and count of each row below it,
    /// as "6; Department Chair 1; Smith, John 1".</summary>
    private static Dictionary<string, string> Sections(Page page, string tableId)
    {
        var sections = new Dictionary<string, string>();
        string heading = null;
        foreach (var tr in page.Find(tableId).Descendants("tr"))
        {
            var cells = tr.Descendants("td").Select(td => HtmlAgilityPack.HtmlEntity.DeEntitize(td.InnerText).Trim()).ToList();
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

        string Link(Page page, string id) => page.Find(id) is { } link ? new Uri(page.Url, link.GetAttributeValue("href", "")).AbsolutePath : null;
        Assert.Equal("/Admin/Reports/UserCount.aspx", Link(forAdministrator, "hlEvaluationCount"));
        Assert.Equal("/Admin/Reports/ClinicalDivisionDashboard.aspx", Link(forAdministrator, "hlClinicalDivisionPicker"));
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
        string faculty = Db.NewLogin("fac");
        Db.User(faculty, "Faculty");
        var browser = SignedIn(faculty);

        // each report sends them to the administration home, which refuses them
        foreach (var report in new[] { "UserCount", "WorkflowProgress", "FacultyStatus", "CustomReport", "DataExport" })
            Assert.Contains("You do not have permission to view this page.", browser.Get("Admin/Reports/" + report + ".aspx").Text);
    }

    [Fact]
    public void UserCountCountsTheUsersOfEachDepartmentDivisionAndSubdivision()
    {
        int department = Department(), first = Division(department), second = Division(department), subdivision = Subdivision(second);
        string chair = Db.NewLogin("Chair"), faculty = Db.NewLogin("Fac");
        Db.User(chair, "Department Chair", departmentId: department);
        Db.User(Db.NewLogin("chief"), "Division Chief", departmentId: department, divisionId: first);
        Db.User(faculty, "Faculty", departmentId: department, divisionId: first);
        Db.User(Db.NewLogin("Fac"), "Faculty", departmentId: department, divisionId: first);
        string other = Db.NewLogin("fac"), inSubdivision = Db.NewLogin("fac");
        Db.User(other, "Faculty", departmentId: department, divisionId: second);
        Db.User(inSubdivision, "Faculty", departmentId: department, divisionId: second, subdivisionId: subdivision);

        var page = Choose(SignedIn().Get("Admin/Reports/UserCount.aspx"), "ddlDepartment", department);
        var report = page.Submit("btnRun", new() { ["ddlShowUsers"] = "Yes" });

        var sections = Sections(report, "tblUserCounts");
        Assert.Equal(new[] { Name("Departments", department), Name("Divisions", first), Name("Divisions", second), Name("Subdivisions", subdivision) }.Order(),
            sections.Keys.Order());
        Assert.Equal("6; Department Chair 1; " + chair + ", Test 1", sections[Name("Departments", department)]);
        Assert.Matches("^3; Division Chief 1; chief\\w+, Test 1; Faculty 2; Fac\\w+, Test 1; Fac\\w+, Test 1$", sections[Name("Divisions", first)]);
        Assert.Contains(faculty + ", Test 1", sections[Name("Divisions", first)]);
        Assert.Equal("2; Division Chief 0; Faculty 1; " + other + ", Test 1", sections[Name("Divisions", second)]);
        Assert.Equal("1; Subdivision Chief 0; Faculty 1; " + inSubdivision + ", Test 1", sections[Name("Subdivisions", subdivision)]);
    }

    [Fact]
    public void UserCountCountsSecondaryAppointmentsUnlessExcluded()
    {
        int department = Department(), first = Division(department), second = Division(department);
        int member = Db.User(Db.NewLogin("fac"), "Faculty", departmentId: department, divisionId: first);
        Db.Execute("UPDATE Users SET SecondaryDivisionId = @second WHERE Id = @member", new { second, member });

        var page = Choose(SignedIn().Get("Admin/Reports/UserCount.aspx"), "ddlDepartment", department);
        page = Choose(page, "ddlDivision", second);
        var withSecondary = page.Submit("btnRun", new() { ["ddlExcludeSecondary"] = "No" });
        var withoutSecondary = page.Submit("btnRun", new() { ["ddlExcludeSecondary"] = "Yes" });

        Assert.Equal("1; Division Chief 0; Faculty 1", Sections(withSecondary, "tblUserCounts")[Name("Divisions", second)]);
        Assert.Equal("0; Division Chief 0; Faculty 0", Sections(withoutSecondary, "tblUserCounts")[Name("Divisions", second)]);
    }

    /// <summary>A department with one division, its chair and chief, and faculty whose responses stand at each step of
    /// their workflow (member, delegate, division chief, department chair).</summary>
    private class Progress
    {
        public int DepartmentId, DivisionId, EvaluationId;
        public Dictionary<string, (int Response, string Name)> At = new();

        public Progress(int year = Year)
        {
            DepartmentId = Department();
            DivisionId = Division(DepartmentId);
            EvaluationId = Evaluation(DepartmentId, year);
            int chair = Db.User(Db.NewLogin("chair"), "Department Chair", departmentId: DepartmentId);
            int chief = Db.User(Db.NewLogin("chief"), "Division Chief", departmentId: DepartmentId, divisionId: DivisionId, primaryDelegateId: chair);
            int delegateId = Db.User(Db.NewLogin("del"), "Faculty", departmentId: DepartmentId, divisionId: DivisionId, primaryDelegateId: chief);
            foreach (var (position, status, step) in new (int?, string, int)[]
                { (1, "Not Started", 1), (1, "In Progress", 1), (2, "In Progress", 2), (3, "In Progress", 3), (4, "In Progress", 4), (null, "Completed", 0) })
            {
                string login = Db.NewLogin("Fac");
                int member = Db.User(login, "Faculty", departmentId: DepartmentId, divisionId: DivisionId, primaryDelegateId: delegateId);
                Workflow(member, delegateId, chief, chair);
                string name = status == "Completed" ? "Completed" : step switch
                {
                    1 => status == "Not Started" ? "Not Started" : "Started",
                    2 => "At Delegate", 3 => "At Division Chief", _ => "At Department Chair",
                };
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
            var type = row.GetAttributeValue("data-type", "");
            if (type == "step") steps[row.Descendants("label").First().InnerText] = current = new List<string>();
            if (type == "response") current.Add(HtmlAgilityPack.HtmlEntity.DeEntitize(row.Descendants("label").First().InnerText));
        }
        return steps;
    }

    private static Page WorkflowProgress(Progress progress) =>
        Choose(Choose(SignedIn().Get("Admin/Reports/WorkflowProgress.aspx"), "ddlYear", Year), "ddlDepartment", progress.DepartmentId);

    [Fact]
    public void WorkflowProgressShowsTheStepEachResponseIsAt()
    {
        var progress = new Progress();

        var page = WorkflowProgress(progress);

        var steps = ResponsesByStep(page);
        Assert.Equal(new[] { "Not Started", "Started", "At Delegate", "At Division Chief", "At Department Chair", "Completed" }, steps.Keys);
        foreach (var (step, at) in progress.At)
            Assert.StartsWith(at.Name + " - ", Assert.Single(steps[step]));
        Assert.Contains(progress.At["At Delegate"].Response.ToString(), page.Find("tblResponseCounts").Descendants("tr")
            .Select(r => r.GetAttributeValue("data-id", "")));
    }

    [Fact]
    public void WorkflowProgressExportsTheChosenResponsesToExcel()
    {
        var progress = new Progress();
        var page = WorkflowProgress(progress);

        var download = page.Submit("btnExportExcel", new() { ["hfExportIds"] = progress.At["Not Started"].Response + "," + progress.At["At Division Chief"].Response });

        var rows = Rows(Sheet(download, "Responses"));
        Assert.Equal(new[] { (progress.At["Not Started"].Name, "Not Started"), (progress.At["At Division Chief"].Name, "At Division Chief") },
            rows.Select(r => (r["Name"], r["Step"])).OrderBy(r => r.Item2 == "Not Started" ? 0 : 1));
        Assert.All(rows, r => Assert.Equal(Name("Divisions", progress.DivisionId), r["Division"]));
    }

    [Fact]
    public void WorkflowProgressDownloadsTheCVsOfTheChosenResponses()
    {
        var progress = new Progress();
        var cv = Guid.NewGuid().ToByteArray();
        Db.Execute(@"INSERT INTO CvFiles (ResponseId, Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt)
                     VALUES (@id, 'cv.pdf', '.pdf', 'application/pdf', @size, @cv, GETDATE(), GETDATE())",
            new { id = progress.At["Started"].Response, size = cv.Length, cv });
        var page = WorkflowProgress(progress);

        var download = page.Submit("btnExportCVs", new() { ["hfExportIds"] = progress.At["Started"].Response + "," + progress.At["Completed"].Response });

        Assert.Equal("application/zip", download.Response.Content.Headers.ContentType?.MediaType);
        using var zip = new ZipArchive(new MemoryStream(download.Body));
        var entry = Assert.Single(zip.Entries);
        Assert.Equal("cv.pdf", entry.FullName);
        using var data = new MemoryStream();
        entry.Open().CopyTo(data);
        Assert.Equal(cv, data.ToArray());
    }

    private static Page FacultyStatus(Progress progress) =>
        Choose(SignedIn().Get("Admin/Reports/FacultyStatus.aspx"), "ddlDepartment", progress.DepartmentId);

    [Fact]
    public void FacultyStatusExportsEachResponsesStatusAndFiltersByStatus()
    {
        var progress = new Progress();
        var page = FacultyStatus(progress);

        var all = Rows(Sheet(page.Submit("btnRun", new() { ["ddlYear"] = Year.ToString(), ["ddlStatus"] = "All" }), "Responses"));
        var notStarted = Rows(Sheet(page.Submit("btnRun", new() { ["ddlYear"] = Year.ToString(), ["ddlStatus"] = "Not Started" }), "Responses"));

        Assert.Equal(progress.At.Select(a => (a.Value.Name, a.Key)).OrderBy(x => x.Name), all.Select(r => (r["Name"], r["Status"])).OrderBy(x => x.Item1));
        Assert.Equal(new[] { (progress.At["Not Started"].Name, "Not Started") }, notStarted.Select(r => (r["Name"], r["Status"])));
    }
}
