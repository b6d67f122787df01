/*
 * Drives the administration pages end to end through a Browser signed in as "admin" or as a seeded
 * user, posting forms and postbacks and then checking both the rendered HTML and the database.
 * Each test seeds its own departments, divisions, subdivisions and users through Db helpers, using
 * names from Db.NewLogin, so tests do not depend on one another's data. Small helpers build the
 * cascading user form and read grids, admin link lists, LinkButton postback targets and the
 * queue's JSON user field out of the HTML. The import and export tests write or read an Excel
 * workbook with ClosedXML.
 */
using ClosedXML.Excel;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// Administration: Admin/Home, Users (List, AddOrEdit, Import, Export), Departments/List and the
/// GetDivisionsInDepartment HTTP action, as the System Administrator "admin" and Faculty Administrators use them.
/// </summary>
public class AdministrationTests
{
    /// <summary>
    /// Inserts an active department and returns the new id given back by Db.Insert. Callers pass a
    /// Db.NewLogin name, so the row can later be found by name.
    /// </summary>
    private static int Department(string name) =>
        Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name });

    /// <summary>
    /// Same pattern one level down: the division is tied to its department through DepartmentId.
    /// Subdivision below ties to its division through DivisionId.
    /// </summary>
    private static int Division(string name, int departmentId) =>
        Db.Insert("INSERT INTO Divisions (Name, Active, DepartmentId) VALUES (@name, 1, @departmentId)", new { name, departmentId });

    private static int Subdivision(string name, int divisionId) =>
        Db.Insert("INSERT INTO Subdivisions (Name, Active, DivisionId) VALUES (@name, 1, @divisionId)", new { name, divisionId });

    /// <summary>
    /// Each call makes a new Browser and signs it in as "admin", the System Administrator login.
    /// </summary>
    private static Browser Admin()
    {
        var browser = new Browser();
        browser.SignIn("admin");
        return browser;
    }

    /// <summary>AddOrEdit with the user type and department chosen (each a postback that fills the lists below it).</summary>
    private static Page UserForm(Browser browser, string userType, int? departmentId = null, int? divisionId = null)
    {
        // The lists are posted in order: user type first, then department, then primary division.
        // A null id stops the chain at that level, which is how the Faculty Administrator and
        // Department Chair forms post fewer levels.
        var page = browser.Get("Admin/Users/AddOrEdit.aspx").PostBack("ddlUserType", fields: new() { ["ddlUserType"] = userType });
        if (departmentId != null) page = page.PostBack("ddlDepartment", fields: new() { ["ddlDepartment"] = departmentId.ToString() });
        if (divisionId != null) page = page.PostBack("ddlPrimaryDivision", fields: new() { ["ddlPrimaryDivision"] = divisionId.ToString() });
        return page;
    }

    [Fact]
    public void AdministratorCreatesADepartmentWithADivisionAndASubdivision()
    {
        // Db.NewLogin gives a name unique to this run, so the department can be read back by name
        // below.
        var name = Db.NewLogin("Dept");
        var page = Admin().Get("Admin/Departments/List.aspx");

        // Each save is its own submit. The id just created is read back from the database so it
        // can fill the next parent hidden field, first hfDepartmentId and then hfDivisionId.
        page = page.Submit("btnSaveDepartment", new() { ["tbDepartmentName"] = name, ["tbDepartmentActive"] = "true" });
        var departmentId = Convert.ToInt32(Db.Scalar("SELECT Id FROM Departments WHERE Name = @name", new { name }));
        page = page.Submit("btnSaveDivision", new() { ["hfDepartmentId"] = departmentId.ToString(), ["tbDivisionName"] = name + " Division", ["tbDivisionActive"] = "true" });
        var divisionId = Convert.ToInt32(Db.Scalar("SELECT Id FROM Divisions WHERE DepartmentId = @departmentId", new { departmentId }));
        page = page.Submit("btnSaveSubdivision", new() { ["hfDivisionId"] = divisionId.ToString(), ["tbSubdivisionName"] = name + " Subdivision", ["tbSubdivisionActive"] = "true" });

        // Checks that the list text shows the new division, followed by its Select link and then
        // the subdivision name.
        Assert.Contains(name + " Division " + "Select " + name + " Subdivision", page.Text);
        Assert.Equal(name + " Subdivision", Db.Scalar("SELECT Name FROM Subdivisions WHERE DivisionId = @divisionId", new { divisionId }));
        // Active is read back as a bool, so posting "true" for tbDivisionActive must have stored
        // the flag as set.
        Assert.Equal(true, Db.Scalar("SELECT Active FROM Divisions WHERE Id = @divisionId", new { divisionId }));
    }

    [Fact]
    public void AdministratorCreatesAChairAndAFacultyUserWithItsWorkflowChainThenEditsTheFacultyUser()
    {
        var departmentId = Department(Db.NewLogin("Dept"));
        var divisionId = Division("Division", departmentId);
        var subdivisionId = Subdivision("Subdivision", divisionId);
        var chairLogin = Db.NewLogin("chair");
        var facultyLogin = Db.NewLogin("faculty");
        var browser = Admin();

        // The chair form is posted with only a department chosen, and cbCanBeDelegate is set to
        // "on".
        var list = UserForm(browser, "Department Chair", departmentId)
            .Submit("btnSaveUser", new() { ["tbLogin"] = chairLogin, ["tbFirstName"] = "Carla", ["tbLastName"] = chairLogin, ["cbCanBeDelegate"] = "on" });
        var chairId = Convert.ToInt32(Db.Scalar("SELECT Id FROM Users WHERE Login = @chairLogin", new { chairLogin }));
        // The chair's own delegates: the secondary one, in the member's division, is the closer and follows the chair
        int otherDivisionDelegate = Db.User(Db.NewLogin("primary"), "Division Chief", departmentId: departmentId, divisionId: Division("Other", departmentId));
        int sameDivisionDelegate = Db.User(Db.NewLogin("secondary"), "Division Chief", departmentId: departmentId, divisionId: divisionId);
        // Written straight into the database after the chair is saved, because the chain built for
        // the faculty user below depends on these two delegate ids.
        Db.Execute("UPDATE Users SET PrimaryDelegateId = @otherDivisionDelegate, SecondaryDelegateId = @sameDivisionDelegate WHERE Id = @chairId",
            new { otherDivisionDelegate, sameDivisionDelegate, chairId });
        var form = UserForm(browser, "Faculty", departmentId, divisionId);
        // The chair must be offered as a value of ddlRelatedUser once the faculty user's
        // department and division are chosen.
        Assert.Contains(form.Find("ddlRelatedUser").Descendants("option"), o => o.GetAttributeValue("value", "") == chairId.ToString());
        // Posts the subdivision, the chair as related user and "Yes" for evaluation required,
        // which are the fields the refusal test shows are needed.
        list = form.Submit("btnSaveUser", new()
        {
            ["tbLogin"] = facultyLogin, ["tbFirstName"] = "Frank", ["tbLastName"] = facultyLogin, ["ddlPrimarySubdivision"] = subdivisionId.ToString(),
            ["ddlRelatedUser"] = chairId.ToString(), ["ddlEvaluationRequired"] = "Yes",
        });

        Assert.EndsWith("/Admin/Users/List.aspx", list.Url.AbsolutePath);
        var faculty = Db.Rows("SELECT * FROM Users WHERE Login = @facultyLogin", new { facultyLogin }).Single();
        Assert.Equal(subdivisionId, faculty["PrimarySubdivisionId"]);
        // Only the Primary workflow is read, ordered by Position.
        var steps = Db.Rows("SELECT StepUserId FROM WorkflowSteps WHERE WorkflowUserId = @id AND WorkflowType = 'Primary' ORDER BY Position", new { id = faculty["Id"] });
        // Three steps are expected: the faculty member itself, then the chair, then the chair's
        // delegate in the same division. The delegate in the "Other" division does not appear.
        Assert.Equal(new object[] { faculty["Id"], chairId, sameDivisionDelegate }, steps.Select(s => s["StepUserId"]));

        var edited = browser.Get("Admin/Users/AddOrEdit.aspx?id=" + faculty["Id"]);
        // Single throws unless exactly one option of the reopened form carries the selected
        // attribute, so this checks the saved subdivision is preselected.
        Assert.Equal(subdivisionId.ToString(), edited.Find("ddlPrimarySubdivision").Descendants("option").Single(o => o.Attributes.Contains("selected")).GetAttributeValue("value", ""));
        // Only tbLastName is posted with a new value, and the save returns to the list that is
        // filtered next.
        list = edited.Submit("btnSaveUser", new() { ["tbLastName"] = facultyLogin + "son" });

        var filtered = list.Submit("btnFilter", new() { ["tbNameFilter"] = facultyLogin + "son" });
        // Each grid row is cut to its first three cells: "Last, First", login and user type.
        // Exactly one row must match the new last name.
        Assert.Equal(new[] { new[] { facultyLogin + "son, Frank", facultyLogin, "Faculty" } }, GridRows(filtered).Select(r => r.Take(3).ToArray()));
    }

    [Fact]
    public void AUserMissingRequiredFieldsIsRefusedWithThePagesMessages()
    {
        var departmentId = Department(Db.NewLogin("Dept"));
        var divisionId = Division("Division", departmentId);
        var existingLogin = Db.NewLogin("taken");
        Db.User(existingLogin, "Faculty");
        var browser = Admin();

        // One submit breaks every rule at once: the login already exists, the last name is empty,
        // and there is no subdivision and no related user while an evaluation is required.
        var page = UserForm(browser, "Faculty", departmentId, divisionId)
            .Submit("btnSaveUser", new() { ["tbLogin"] = existingLogin, ["tbFirstName"] = "Only", ["ddlEvaluationRequired"] = "Yes" });

        // Remaining on AddOrEdit, together with the count of one below, shows the user was not
        // saved and the existing row was not replaced.
        Assert.EndsWith("/Admin/Users/AddOrEdit.aspx", page.Url.AbsolutePath);
        Assert.Contains("There is already a user in the system with the specified username.", page.Text);
        Assert.Contains("You must specify both a first and last name.", page.Text);
        Assert.Contains("You must select a primary or secondary subdivision for this type of user.", page.Text);
        Assert.Contains("You must select a primary or secondary delegate for this type of user.", page.Text);
        Assert.Contains("You must select a primary delegate if a primary evaluation is required.", page.Text);
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Users WHERE Login = @existingLogin", new { existingLogin })));

        var chairLogin = Db.NewLogin("chair");
        Db.User(chairLogin, "Department Chair", departmentId: departmentId);
        Db.User(Db.NewLogin("chair"), "Department Chair", departmentId: departmentId); // two chairs already, as an import may leave
        // Both existing chairs are in the same department, and the message is expected to name the
        // first one inserted, chairLogin.
        var secondChair = UserForm(browser, "Department Chair", departmentId)
            .Submit("btnSaveUser", new() { ["tbLogin"] = Db.NewLogin("chair"), ["tbFirstName"] = "Second", ["tbLastName"] = "Chair" });

        Assert.Contains("There can only be one department chair per department and " + chairLogin + ", Test is already assigned that role.", secondChair.Text);
    }

    [Fact]
    public void DeletingADelegateIsRefusedAndAUserWithoutHistoryIsDeleted()
    {
        var chairLogin = Db.NewLogin("chair");
        var chairId = Db.User(chairLogin, "Department Chair", canBeLinkedUser: true);
        // The faculty user has the chair as primary delegate and also a two-step workflow through
        // the chair, so the chair is referenced in both ways.
        var facultyId = Db.User(Db.NewLogin("faculty"), "Faculty", primaryDelegateId: chairId);
        Db.Insert("INSERT INTO WorkflowSteps (WorkflowType, Position, WorkflowUserId, StepUserId) VALUES ('Primary', 1, @facultyId, @facultyId)", new { facultyId });
        Db.Insert("INSERT INTO WorkflowSteps (WorkflowType, Position, WorkflowUserId, StepUserId) VALUES ('Primary', 2, @facultyId, @chairId)", new { facultyId, chairId });
        var plainLogin = Db.NewLogin("plain");
        var plainId = Db.User(plainLogin, "Central Office");
        var list = Admin().Get("Admin/Users/List.aspx").Submit("btnFilter", new() { ["tbNameFilter"] = chairLogin });

        // Both deletes post hfUserId. The second one is sent from the refusal page, so that page
        // must still offer the delete button.
        var refused = list.Submit("btnDeleteUser", new() { ["hfUserId"] = chairId.ToString() });
        var deleted = refused.Submit("btnDeleteUser", new() { ["hfUserId"] = plainId.ToString() });

        Assert.Contains("The user you are trying to delete is configured as the delegate to one or more users.", refused.Text);
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Users WHERE Id = @chairId", new { chairId })));
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Users WHERE Id = @plainId", new { plainId })));
        // The refusal message must not carry over onto the page shown after a delete that
        // succeeds.
        Assert.DoesNotContain("configured as the delegate", deleted.Text);
    }

    [Fact]
    public void ImportAddsTheUsersOfTheFileAndLeavesOutALineWithAnUnknownUserType()
    {
        var departmentName = Db.NewLogin("Dept");
        var departmentId = Department(departmentName);
        var divisionId = Division(departmentName + " Division", departmentId);
        var subdivisionId = Subdivision(departmentName + " Subdivision", divisionId);
        var chairLogin = Db.NewLogin("chair");
        var chairId = Db.User(chairLogin, "Department Chair", departmentId: departmentId, canBeLinkedUser: true);
        var facultyLogin = Db.NewLogin("faculty");
        var badLogin = Db.NewLogin("bad");

        byte[] file;
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.Worksheets.Add("Users");
            // Heading row. Each data row below is written cell by cell in this same column order.
            string[] heading = { "Username", "Email", "Employee Number", "First Name", "Middle Name", "Last Name", "User Type", "Can Be Delegate",
                "Exclude From Workflow", "Evaluation Required", "Not Required Reason", "Not Required Other", "Department", "Division", "Subdivision", "Rank", "Step 1", "Step 2" };
            // Step 1 names the seeded chair, and Step 2 names a fresh login that matches no Users
            // row.
            string[] faculty = { facultyLogin, "f@example.org", "E123", "Ida", "M", facultyLogin, "Faculty", "no", "no", "Yes", "", "", departmentName,
                departmentName + " Division", departmentName + " Subdivision", "Assistant Professor", chairLogin, Db.NewLogin("nobody") };
            // This row stops after Evaluation Required and has the user type "Wizard". It must be
            // left out while the rest of the import still succeeds.
            string[] bad = { badLogin, "b@example.org", "E124", "Bad", "", badLogin, "Wizard", "no", "no", "Yes" };
            // ClosedXML cells are numbered from 1, so array index c goes to column c + 1. The
            // heading fills row 1, the faculty row 2 and the bad row 3.
            for (int c = 0; c < heading.Length; c++) sheet.Cell(1, c + 1).Value = heading[c];
            for (int c = 0; c < faculty.Length; c++) sheet.Cell(2, c + 1).Value = faculty[c];
            for (int c = 0; c < bad.Length; c++) sheet.Cell(3, c + 1).Value = bad[c];
            // The workbook is saved to memory, and its bytes are uploaded as fuUserFile under an
            // .xlsx name.
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            file = stream.ToArray();
        }

        var page = Admin().Get("Admin/Users/Import.aspx")
            .Submit("btnImportUsers", files: new() { ["fuUserFile"] = ("users.xlsx", file) });

        Assert.Contains("The users were imported.", page.Text);
        var user = Db.Rows("SELECT * FROM Users WHERE Login = @facultyLogin", new { facultyLogin }).Single();
        Assert.Equal("Faculty", user["UserType"]);
        Assert.Equal("E123", user["EmployeeNumber"]);
        Assert.Equal("M", user["MiddleName"]);
        Assert.Equal("Assistant Professor", user["TorrelioRank"]);
        Assert.Equal(departmentId, user["DepartmentId"]);
        Assert.Equal(subdivisionId, user["PrimarySubdivisionId"]);
        // the step of an unknown login is left out
        var steps = Db.Rows("SELECT StepUserId FROM WorkflowSteps WHERE WorkflowUserId = @id ORDER BY Position", new { id = user["Id"] });
        // Two rows are expected: the user itself at the first position, then the chair from Step
        // 1.
        Assert.Equal(new object[] { user["Id"], chairId }, steps.Select(s => s["StepUserId"]));
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Users WHERE Login = @badLogin", new { badLogin })));
    }

    [Fact]
    public void ExportReturnsTheUsersOfTheDepartmentAsAWorkbook()
    {
        var departmentName = Db.NewLogin("Dept");
        var departmentId = Department(departmentName);
        var login = Db.NewLogin("faculty");
        Db.User(login, "Faculty", firstName: "Eve", email: "eve@example.org", departmentId: departmentId);
        var otherLogin = Db.NewLogin("other");
        // A user in another department, which must not appear because the list is opened for
        // departmentId only.
        Db.User(otherLogin, "Faculty", departmentId: Department(Db.NewLogin("Dept")));
        var browser = Admin();
        var list = browser.Get("Admin/Users/List.aspx?departmentId=" + departmentId);

        // The export link's href is resolved against the list URL, so even a relative href gives
        // the path and query to request.
        var export = browser.Get(new Uri(list.Url, list.Find("hlExport").GetAttributeValue("href", null)).PathAndQuery);

        // The attachment's file name is the department name with .xlsx added.
        Assert.Equal("attachment; filename=" + departmentName + ".xlsx", export.Response.Content.Headers.ContentDisposition.ToString());
        using var workbook = new XLWorkbook(new MemoryStream(export.Body));
        var sheet = workbook.Worksheet("Users");
        Assert.Equal("Username", sheet.Cell("C1").GetString());
        // Rows after the heading hold one login each in column C, and only this department's
        // single user may be listed.
        var logins = sheet.RowsUsed().Skip(1).Select(r => r.Cell("C").GetString()).ToList();
        Assert.Equal(new[] { login }, logins);
        // Row 2 is that user: first name in column B and email in column D.
        Assert.Equal("Eve", sheet.Cell("B2").GetString());
        Assert.Equal("eve@example.org", sheet.Cell("D2").GetString());
    }

    [Fact]
    public void AFacultyAdministratorSeesOnlyTheLinksTheCodeGivesThatType()
    {
        var departmentId = Department(Db.NewLogin("Dept"));
        var divisionId = Division("Division", departmentId);
        var divisionAdmin = Db.NewLogin("fadiv");
        var departmentAdmin = Db.NewLogin("fadept");
        var browser = Admin();
        // In hfAssignmentLookup, this admin is given a real divisionId. The second admin below has
        // divisionId 0, and that difference is what separates the two kinds of link list checked
        // at the end.
        UserForm(browser, "Faculty Administrator").Submit("btnSaveUser", new()
        {
            ["tbLogin"] = divisionAdmin, ["tbFirstName"] = "Dina", ["tbLastName"] = divisionAdmin,
            ["hfAssignmentLookup"] = "[{\"departmentId\":" + departmentId + ",\"divisionId\":" + divisionId + ",\"subdivisionId\":0}]",
        });
        UserForm(browser, "Faculty Administrator").Submit("btnSaveUser", new()
        {
            ["tbLogin"] = departmentAdmin, ["tbFirstName"] = "Dora", ["tbLastName"] = departmentAdmin,
            ["hfAssignmentLookup"] = "[{\"departmentId\":" + departmentId + ",\"divisionId\":0,\"subdivisionId\":0}]",
        });
        // Confirms the division admin's assignment row was stored with that DivisionId.
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM AdministratorAssignments aa JOIN Users u ON u.Id = aa.UserId WHERE u.Login = @divisionAdmin AND aa.DivisionId = @divisionId", new { divisionAdmin, divisionId })));

        // SignIn returns the Page reached after signing in, and both admins must land on
        // Admin/Home.
        var divisionHome = new Browser().SignIn(divisionAdmin);
        var departmentHome = new Browser().SignIn(departmentAdmin);

        Assert.EndsWith("/Admin/Home.aspx", divisionHome.Url.AbsolutePath);
        // LinksOf adds "Administration" in front. The department admin gets one link more,
        // Evaluations, than the division admin.
        Assert.Equal("Administration Users Evaluation queue Reminders Reports", LinksOf(divisionHome));
        Assert.Equal("Administration Users Evaluations Evaluation queue Reminders Reports", LinksOf(departmentHome));
        // The division admin's Evaluation queue link leads to DelegateQueue.aspx.
        Assert.EndsWith("/DelegateQueue.aspx", divisionHome.Find("hlEvaluationQueue").GetAttributeValue("href", ""));
    }

    [Fact]
    public void TheAlterEgoSwitchOfTheQueueChangesTheSignedInUserAndBack()
    {
        var departmentId = Department(Db.NewLogin("Dept"));
        var chairLogin = Db.NewLogin("chair");
        var chairId = Db.User(chairLogin, "Department Chair", departmentId: departmentId);
        var leaderLogin = Db.NewLogin("leader");
        var leaderId = Db.User(leaderLogin, "Department Chair", departmentId: Department(Db.NewLogin("Dept")));
        // Each chair is made the other's AlterEgoId, so the toggle can switch in both directions.
        Db.Execute("UPDATE Users SET AlterEgoId = @leaderId WHERE Id = @chairId", new { leaderId, chairId });
        Db.Execute("UPDATE Users SET AlterEgoId = @chairId WHERE Id = @leaderId", new { leaderId, chairId });

        // A chair signing in lands on the queue, and its hfUser field must hold the chair's id.
        var queue = new Browser().SignIn(chairLogin);
        Assert.Equal(chairId, QueueUserId(queue));
        Assert.Equal("Switch To Conference Leader Account", queue.Find("lbToggleAlterEgo").InnerText);
        // Two toggles in a row: the first must switch to the leader, and the second must come back
        // to the chair, each landing on DelegateQueue.
        var asLeader = queue.PostBack(PostBackTarget(queue, "lbToggleAlterEgo"));
        var asChair = asLeader.PostBack(PostBackTarget(asLeader, "lbToggleAlterEgo"));

        Assert.EndsWith("/DelegateQueue.aspx", asLeader.Url.AbsolutePath);
        Assert.Equal(leaderId, QueueUserId(asLeader));
        Assert.Equal("Switch To Department Chair Account", asLeader.Find("lbToggleAlterEgo").InnerText);
        Assert.Equal(chairId, QueueUserId(asChair));
        Assert.Equal("Switch To Conference Leader Account", asChair.Find("lbToggleAlterEgo").InnerText);
    }

    /// <summary>The id of the user the queue is shown for (its hfUser field, the signed-in user as JSON).</summary>
    private static int QueueUserId(Page queue) =>
        System.Text.Json.JsonDocument.Parse(HtmlAgilityPack.HtmlEntity.DeEntitize(queue.Find("hfUser").GetAttributeValue("value", ""))).RootElement.GetProperty("id").GetInt32();

    /// <summary>The name a postback link (a LinkButton, which has no name attribute) posts back under.</summary>
    private static string PostBackTarget(Page page, string controlId) =>
        System.Text.RegularExpressions.Regex.Match(HtmlAgilityPack.HtmlEntity.DeEntitize(page.Find(controlId).GetAttributeValue("href", "")), @"__doPostBack\('([^']*)'").Groups[1].Value;

    /// <summary>
    /// Picks table rows by class rgRow or rgAltRow and returns each as its entity-decoded, trimmed
    /// cell texts. SelectNodes returns null when no row matches, which becomes an empty list.
    /// </summary>
    private static List<string[]> GridRows(Page page) =>
        page.Document.DocumentNode.SelectNodes("//tr[@class='rgRow' or @class='rgAltRow']")?
            .Select(r => r.Elements("td").Select(c => HtmlAgilityPack.HtmlEntity.DeEntitize(c.InnerText).Trim()).ToArray()).ToList() ?? new();

    /// <summary>
    /// Joins the texts of the links under the admin-links list with single spaces after a leading
    /// "Administration". For example, four links give "Administration Users Evaluation queue
    /// Reminders Reports".
    /// </summary>
    private static string LinksOf(Page page) =>
        "Administration " + string.Join(" ", page.Document.DocumentNode.SelectNodes("//ul[@class='admin-links']//a").Select(a => a.InnerText.Trim()));

    [Fact]
    public void GetDivisionsInDepartmentReturnsTheDivisionsOfThatDepartment()
    {
        var departmentId = Department(Db.NewLogin("Dept"));
        // "Surgery B" is inserted before "Surgery A", so the expected order A, B shows the result
        // is sorted by name and not by insertion.
        Division("Surgery B", departmentId);
        Division("Surgery A", departmentId);
        // A division of another department, which must not be returned.
        Division("Elsewhere", Department(Db.NewLogin("Dept")));

        var page = Admin().Get("HttpActionHandler.aspx?action=GetDivisionsInDepartment&departmentId=" + departmentId);

        // The response body is raw JSON: an array of objects with a Name property, one per
        // division.
        var divisions = System.Text.Json.JsonDocument.Parse(page.Html).RootElement.EnumerateArray();
        Assert.Equal(new[] { "Surgery A", "Surgery B" }, divisions.Select(d => d.GetProperty("Name").GetString()));
    }
}
