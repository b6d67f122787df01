/*
 * Checks the reviewer queue and the system queue. Departments, users, primary workflows and
 * responses are written straight into the database, then a user signs in and posts the queue's
 * filter, approve, reject and recall controls. Workflow puts the owner at position 1 and each
 * reviewer after it, and a response's WorkflowPosition says whose step it is; Response and Chain
 * use this to decide who must act. RowControl finds a row's control through the response id in its
 * hidden field. Every Submit or PostBack acts on a queue page already loaded, and the results are
 * read back from Responses, WorkflowActions and the page's text.
 */
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// DelegateQueue.aspx for each reviewer role (Partners queue plugin), its filters and the workflow moves
/// (Partners workflow plugin and privilege manager); SystemQueue.aspx for the administrator.
/// </summary>
public class QueueTests
{
    /// <summary>
    /// Evaluation year of the responses made here; Year - 1 serves as a second year for the year
    /// filter.
    /// </summary>
    private const int Year = 2041;

    /// <summary>
    /// Each call inserts an active department named from Db.NewLogin and returns its id; Division
    /// and Subdivision do the same one level down.
    /// </summary>
    private static int Department() => Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Dept") });

    private static int Division(int departmentId) =>
        Db.Insert("INSERT INTO Divisions (Name, Active, DepartmentId) VALUES (@name, 1, @departmentId)", new { name = Db.NewLogin("Div"), departmentId });

    private static int Subdivision(int divisionId) =>
        Db.Insert("INSERT INTO Subdivisions (Name, Active, DivisionId) VALUES (@name, 1, @divisionId)", new { name = Db.NewLogin("Sub"), divisionId });

    /// <summary>
    /// Each call adds an evaluation of the given year with no department, so several evaluations
    /// can share a year.
    /// </summary>
    private static int Evaluation(int year) =>
        Db.Insert("INSERT INTO Evaluations (Year, ReviewType, Status, LastFormScopeUniqueId) VALUES (@year, 'Full', 'Active', 0)", new { year });

    /// <summary>The owner's primary workflow: the owner at position 1, then each reviewer.</summary>
    private static void Workflow(int ownerId, params int[] reviewerIds)
    {
        // Example: Workflow(owner, delegate, chief) stores positions 1, 2 and 3 for owner,
        // delegate and chief, all under the owner's WorkflowUserId.
        var steps = new[] { ownerId }.Concat(reviewerIds).ToArray();
        for (int i = 0; i < steps.Length; i++)
            Db.Execute("INSERT INTO WorkflowSteps (WorkflowType, Position, WorkflowUserId, StepUserId) VALUES ('Primary', @position, @ownerId, @stepUserId)",
                new { position = i + 1, ownerId, stepUserId = steps[i] });
    }

    /// <summary>
    /// The task follows the position: at 1 the owner must Revise, and at any later position the
    /// step user there must Review. For example, position 2 of Chain's workflow puts the response
    /// in the delegate's queue.
    /// </summary>
    private static int Response(int userId, int evaluationId, int position) =>
        Db.Insert(@"INSERT INTO Responses (ResponseType, Status, WorkflowPosition, WorkflowTask, EvaluationId, UserId)
                    VALUES ('Primary', 'In Progress', @position, @task, @evaluationId, @userId)",
            new { position, task = position == 1 ? "Revise" : "Review", evaluationId, userId });

    /// <summary>
    /// An assessment by the given reviewer. Approving needs one from the delegate, but the chair's
    /// administrator moves a response on without one.
    /// </summary>
    private static void Assessment(int responseId, int userId) =>
        Db.Execute("INSERT INTO Assessments (AnswerToQuestion01, AnswerToQuestion02, AnswerToQuestion03, ResponseId, UserId) VALUES ('a', 'b', 'c', @responseId, @userId)",
            new { responseId, userId });

    /// <summary>
    /// Single throws unless the response exists. WorkflowPosition comes back null once the response
    /// is completed.
    /// </summary>
    private static Dictionary<string, object> ResponseRow(int id) =>
        Db.Rows("SELECT WorkflowPosition, WorkflowTask, Status FROM Responses WHERE Id = @id", new { id }).Single();

    /// <summary>Shows the queue for the filters (show "All" or "Action Required", a year, a last name).</summary>
    private static Page Filter(Page queue, string show, int year = Year, string name = "") =>
        queue.Submit("btnFilter", new() { ["ddlShow"] = OptionValue(queue, "ddlShow", show), ["ddlEvaluationYear"] = year.ToString(), ["tbDisplayName"] = name });

    /// <summary>
    /// Single throws unless exactly one option has that text.
    /// </summary>
    private static string OptionValue(Page page, string selectId, string text) =>
        page.Find(selectId).Descendants("option").Single(o => o.InnerText == text).GetAttributeValue("value", "");

    /// <summary>The form name of a template control in the queue row of the given response.</summary>
    private static string RowControl(Page queue, int responseId, string controlId)
    {
        // Each row's hidden hfResponseId holds its response id. Single fails if the response has
        // no row in this queue.
        var hidden = queue.Document.DocumentNode.Descendants("input")
            .Single(n => (n.GetAttributeValue("name", "")).EndsWith("$hfResponseId") && n.GetAttributeValue("value", "") == responseId.ToString());
        var name = hidden.GetAttributeValue("name", "");
        // Swaps the trailing hfResponseId for the wanted id and keeps the row's prefix:
        // "grid$row2$hfResponseId" with cbSelect gives "grid$row2$cbSelect".
        return name.Substring(0, name.Length - "hfResponseId".Length) + controlId;
    }

    /// <summary>A faculty member of a new department and division with a response in the Year evaluation at the
    /// given position of the workflow: the member, a delegate (Faculty), the division chief.</summary>
    private static (int Response, string Faculty, string Delegate, int DelegateId, string Chief) Chain(int position, string lastName = null)
    {
        // Every chain gets its own department and division, so two chains fall in different
        // departments; the system queue fact relies on this.
        int department = Department(), division = Division(department);
        string faculty = Db.NewLogin("Fac"), delegateLogin = Db.NewLogin("del"), chief = Db.NewLogin("chief");
        int chiefId = Db.User(chief, "Division Chief", departmentId: department, divisionId: division);
        // Besides the workflow, primaryDelegateId links faculty to delegate and delegate to chief.
        int delegateId = Db.User(delegateLogin, "Faculty", departmentId: department, divisionId: division, primaryDelegateId: chiefId);
        int facultyId = Db.User(faculty, "Faculty", lastName: lastName, departmentId: department, divisionId: division, primaryDelegateId: delegateId);
        // Positions: faculty 1, delegate 2, chief 3. Position 2 puts the response before the
        // delegate, and position 3 before the chief.
        Workflow(facultyId, delegateId, chiefId);
        // The returned name is the last name when one is given, otherwise the login; it is the
        // text the facts look for in queue pages.
        return (Response(facultyId, Evaluation(Year), position), lastName ?? faculty, delegateLogin, delegateId, chief);
    }

    private static Page Queue(string login, string show)
    {
        // A fresh browser for each call, so every queue is seen under its own sign-in.
        var browser = new Browser();
        browser.SignIn(login);
        return Filter(browser.Get("DelegateQueue.aspx"), show);
    }

    [Theory]
    [InlineData("Faculty")]
    [InlineData("Department Chair")]
    [InlineData("Division Chief")]
    [InlineData("Subdivision Chief")]
    [InlineData("Faculty Administrator")]
    [InlineData("Department Administrator")]
    [InlineData("Division Administrator")]
    public void EachRoleSeesTheResponsesInItsPurview(string role)
    {
        int department = Department(), division = Division(department), subdivision = Subdivision(division);
        int otherDepartment = Department(), otherDivision = Division(otherDepartment), otherSubdivision = Subdivision(otherDivision);
        var reviewerLogin = Db.NewLogin("rev");
        // A Faculty Administrator has no department of its own and reaches one only through
        // AdministratorAssignments. The other roles get the department, plus a division and
        // subdivision when the role is tied to one.
        int reviewer = role == "Faculty Administrator"
            ? Db.User(reviewerLogin, role)
            : Db.User(reviewerLogin, role, departmentId: department,
                divisionId: role is "Division Chief" or "Subdivision Chief" or "Division Administrator" ? division : null,
                subdivisionId: role == "Subdivision Chief" ? subdivision : null);
        // the step the queue acts on: the reviewer's, or for an administrator the chair's (the division chief's) it stands in for
        int stepUser = reviewer;
        if (role == "Faculty Administrator")
            Db.Execute("INSERT INTO AdministratorAssignments (UserId, DepartmentId) VALUES (@reviewer, @department)", new { reviewer, department });
        // An administrator acts on another user's step: a Division Administrator on the division
        // chief's, the other administrators on the department chair's. Every other role acts on
        // its own step.
        if (role == "Division Administrator")
            stepUser = Db.User(Db.NewLogin("chief"), "Division Chief", departmentId: department, divisionId: division);
        else if (role.EndsWith("Administrator"))
            stepUser = Db.User(Db.NewLogin("chair"), "Department Chair", departmentId: department);
        int evaluation = Evaluation(Year);

        string mine = Db.NewLogin("Mine"), waiting = Db.NewLogin("Waiting"), outside = Db.NewLogin("Outside");
        int mineId = Db.User(mine, "Faculty", departmentId: department, divisionId: division, subdivisionId: subdivision);
        int waitingId = Db.User(waiting, "Faculty", departmentId: department, divisionId: division, subdivisionId: subdivision);
        int outsideId = Db.User(outside, "Faculty", departmentId: otherDepartment, divisionId: otherDivision, subdivisionId: otherSubdivision);
        int outsideReviewer = Db.User(Db.NewLogin("else"), "Faculty");
        // mine and waiting have the step user at position 2; outside has a different reviewer and
        // lives in another department.
        Workflow(mineId, stepUser);
        Workflow(waitingId, stepUser);
        Workflow(outsideId, outsideReviewer);
        // At position 2 it is the step user's turn, so mine needs action. waiting sits with its
        // owner at position 1 and shows only under All. outside shows in neither view.
        Response(mineId, evaluation, 2);
        Response(waitingId, evaluation, 1);
        Response(outsideId, evaluation, 2);

        var browser = new Browser();
        browser.SignIn(reviewerLogin);
        var queue = browser.Get("DelegateQueue.aspx");
        // Both filters are posted from the same loaded page.
        var actionRequired = Filter(queue, "Action Required");
        var all = Filter(queue, "All");

        Assert.Contains(mine, actionRequired.Text);
        Assert.DoesNotContain(waiting, actionRequired.Text);
        Assert.DoesNotContain(outside, actionRequired.Text);
        Assert.Contains(mine, all.Text);
        Assert.Contains(waiting, all.Text);
        Assert.DoesNotContain(outside, all.Text);
    }

    [Fact]
    public void NameAndYearFiltersNarrowTheQueue()
    {
        var token = Db.NewLogin("Nf");
        // Smith's response sits with its delegate at position 2. Jones and Brown get the same
        // delegate at position 2, Jones in Year and Brown in Year - 1.
        var smith = Chain(2, token + "Smith");
        int jones = Db.User(Db.NewLogin("jones"), "Faculty", lastName: token + "Jones");
        int brown = Db.User(Db.NewLogin("brown"), "Faculty", lastName: token + "Brown");
        Workflow(jones, smith.DelegateId);
        Workflow(brown, smith.DelegateId);
        Response(jones, Evaluation(Year), 2);
        Response(brown, Evaluation(Year - 1), 2);

        // The All view for Year shows Smith and Jones but not Brown.
        var queue = Queue(smith.Delegate, "All");
        // All three last names share the token, so "Sm" after it is needed to match Smith and not
        // Jones.
        var byName = Filter(queue, "All", name: token + "Sm");
        var earlierYear = Filter(queue, "All", year: Year - 1);

        Assert.Contains(token + "Jones", queue.Text);
        Assert.DoesNotContain(token + "Brown", queue.Text);
        Assert.Contains(token + "Smith", byName.Text);
        Assert.DoesNotContain(token + "Jones", byName.Text);
        Assert.Contains(token + "Brown", earlierYear.Text);
        Assert.DoesNotContain(token + "Smith", earlierYear.Text);
    }

    [Fact]
    public void FacultyAdministratorMovesTheChairsResponseOnWithoutAssessment()
    {
        int department = Department();
        string administrator = Db.NewLogin("fa"), faculty = Db.NewLogin("Fac");
        // The administrator reaches the department only through this assignment row.
        int administratorId = Db.User(administrator, "Faculty Administrator");
        Db.Execute("INSERT INTO AdministratorAssignments (UserId, DepartmentId) VALUES (@administratorId, @department)", new { administratorId, department });
        int chair = Db.User(Db.NewLogin("chair"), "Department Chair", departmentId: department);
        int facultyId = Db.User(faculty, "Faculty", departmentId: department);
        // The chair is the last step, at position 2.
        Workflow(facultyId, chair);
        int response = Response(facultyId, Evaluation(Year), 2);

        var queue = Queue(administrator, "Action Required");
        // Ticks the row's checkbox and presses Approve. There is no assessment and no step after
        // the chair, yet the response is completed and leaves the workflow.
        queue.Submit("btnApprove", new() { [RowControl(queue, response, "cbSelect")] = "on" });

        var row = ResponseRow(response);
        Assert.Equal("Completed", row["Status"]);
        Assert.Null(row["WorkflowPosition"]);
    }

    [Fact]
    public void MoveToNextHandsTheResponseToTheNextStepUser()
    {
        var chain = Chain(2);
        Assessment(chain.Response, chain.DelegateId);

        var queue = Queue(chain.Delegate, "Action Required");
        var after = queue.Submit("btnApprove", new() { [RowControl(queue, chain.Response, "cbSelect")] = "on" });

        // The delegate's assessment lets the response move from 2 to 3, the chief.
        Assert.Equal(3, ResponseRow(chain.Response)["WorkflowPosition"]);
        Assert.DoesNotContain(chain.Faculty, Filter(after, "Action Required").Text);
        Assert.Contains(chain.Faculty, Queue(chain.Chief, "Action Required").Text);

        // a next step user excluded from the workflow is passed over: here the response is completed
        var excluded = Chain(2);
        Assessment(excluded.Response, excluded.DelegateId);
        // Flagging the chief's user row is enough; the workflow steps stay as Chain made them.
        Db.Execute("UPDATE Users SET ExcludeFromWorkflow = 1 WHERE Login = @chief", new { chief = excluded.Chief });
        queue = Queue(excluded.Delegate, "Action Required");
        queue.Submit("btnApprove", new() { [RowControl(queue, excluded.Response, "cbSelect")] = "on" });

        Assert.Equal("Completed", ResponseRow(excluded.Response)["Status"]);
    }

    [Fact]
    public void MoveToNextNeedsTheReviewersAssessment()
    {
        var chain = Chain(2);

        var queue = Queue(chain.Delegate, "Action Required");
        var after = queue.Submit("btnApprove", new() { [RowControl(queue, chain.Response, "cbSelect")] = "on" });

        // Without an assessment the move is refused with this message naming the member, and the
        // position stays at 2.
        Assert.Contains("You must provide an assessment of " + chain.Faculty, after.Text);
        Assert.Equal(2, ResponseRow(chain.Response)["WorkflowPosition"]);
    }

    [Fact]
    public void UserWhoIsNoLongerTheCurrentStepUserCannotMoveIt()
    {
        var chain = Chain(2);
        Assessment(chain.Response, chain.DelegateId);
        var queue = Queue(chain.Delegate, "Action Required");
        // meanwhile the response went on to the division chief
        Db.Execute("UPDATE Responses SET WorkflowPosition = 3 WHERE Id = @id", new { id = chain.Response });

        // Both buttons post from the page loaded while the delegate still held the response, and
        // neither may change it.
        queue.Submit("btnApprove", new() { [RowControl(queue, chain.Response, "cbSelect")] = "on" });
        queue.Submit("btnReject", new() { [RowControl(queue, chain.Response, "cbSelect")] = "on" });

        Assert.Equal(3, ResponseRow(chain.Response)["WorkflowPosition"]);
        // No workflow action is recorded for either refused move.
        Assert.Equal(0, Db.Scalar("SELECT COUNT(*) FROM WorkflowActions WHERE ResponseId = @id", new { id = chain.Response }));
    }

    [Fact]
    public void MoveToPreviousReturnsTheResponseToThePreviousStepUser()
    {
        var chain = Chain(3);

        var queue = Queue(chain.Chief, "Action Required");
        // Reject moves the response back one step, from the chief at 3 to the delegate at 2.
        queue.Submit("btnReject", new() { [RowControl(queue, chain.Response, "cbSelect")] = "on" });

        Assert.Equal(2, ResponseRow(chain.Response)["WorkflowPosition"]);
        Assert.Contains(chain.Faculty, Queue(chain.Delegate, "Action Required").Text);
    }

    [Fact]
    public void PreviousStepUserRecallsTheResponse()
    {
        var chain = Chain(3);

        var queue = Queue(chain.Delegate, "All");
        // The recall link is offered to the previous step user in the All view.
        Assert.Contains(RowControl(queue, chain.Response, "lbRecall"), queue.Html);
        // Recalling brings the response back to position 2 with the Review task. Its row then
        // offers the checkbox and no longer the recall link.
        var after = queue.PostBack(RowControl(queue, chain.Response, "lbRecall"));

        var row = ResponseRow(chain.Response);
        Assert.Equal(2, row["WorkflowPosition"]);
        Assert.Equal("Review", row["WorkflowTask"]);
        Assert.NotNull(after.Find(RowControl(after, chain.Response, "cbSelect")));
        Assert.DoesNotContain(RowControl(after, chain.Response, "lbRecall"), after.Html);
    }

    [Fact]
    public void SystemQueueListsEveryResponseForTheAdministratorAndFiltersByDepartment()
    {
        var token = Db.NewLogin("Sq");
        var first = Chain(2, token + "First");
        var second = Chain(1, token + "Second");
        // The owner's department id feeds the department filter, and its division name must appear
        // in ddlDivision after the department postback.
        var owner = Db.Rows(@"SELECT u.DepartmentId, d.Name AS DivisionName FROM Responses r INNER JOIN Users u ON r.UserId = u.Id
                                INNER JOIN Divisions d ON u.PrimaryDivisionId = d.Id WHERE r.Id = @id", new { id = first.Response }).Single();

        var browser = new Browser();
        browser.SignIn("admin");
        var queue = browser.Get("SystemQueue.aspx");
        // Filtering by the shared token lists both chains, even though they are in different
        // departments.
        var all = queue.Submit("btnFilter", new() { ["ddlEvaluationYear"] = Year.ToString(), ["tbDisplayName"] = token });
        // The department postback only fills ddlDivision; Filter must be pressed again to narrow
        // the list.
        var departmentChosen = all.PostBack("ddlDepartment", "", new() { ["ddlDepartment"] = owner["DepartmentId"].ToString() });
        var department = departmentChosen.Submit("btnFilter");

        Assert.Contains(token + "First", all.Text);
        Assert.Contains(token + "Second", all.Text);
        // Each row links to the response's view page.
        Assert.Contains("ViewResponse.aspx?responseId=" + first.Response, all.Html);
        Assert.Contains(token + "First", department.Text);
        Assert.DoesNotContain(token + "Second", department.Text);
        Assert.Contains((string)owner["DivisionName"], departmentChosen.Find("ddlDivision").InnerText);
    }
}
