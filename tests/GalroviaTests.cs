/*
 * Drives the site as the users of a three-step workflow to reach each Galrovia plugin:
 * authentication, navigation, the delegate queue, workflow submission, the privilege manager,
 * assessments and the CV file store. Each test builds its own department, division, users and
 * response through Chain. The test then signs in the role whose page is under test and, where it
 * must, reads the Responses row back to check what the page stored.
 */
using System.Text;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// The site with the Galrovia plugins (run in SysDev, where the Galrovia authentication plugin skips the password):
/// one test for each plugin class, along the job that reaches it.
/// </summary>
[Trait("Run", "Galrovia")]
public class GalroviaTests
{
    /// <summary>
    /// Every Chain's evaluation is created for this year, and Queue filters the delegate queue by
    /// the same year.
    /// </summary>
    private const int Year = 2051;

    /// <summary>A faculty member, a Division Chief delegate and a Department Chair above, in one division, with the
    /// Primary workflow member (1), chief (2), chair (3) and a response in the Year evaluation at the given step.</summary>
    private class Chain
    {
        /// <summary>
        /// The constructor fills these ids; ResponseId keys every later page request and the Stored
        /// read.
        /// </summary>
        public int DepartmentId, DivisionId, FacultyId, ChiefId, ChairId, ResponseId;
        public string Faculty, Chief, Chair;
        public Data.Form Form;

        /// <summary>EditResponse with a value in the single-line text (a response with no values is not saved).</summary>
        public Page SaveEdit(Browser browser, string button, Dictionary<string, (string Name, byte[] Data)> files = null)
        {
            var edit = browser.Get($"EditResponse.aspx?responseId={ResponseId}");
            // Input names end with "Field" plus the SingleLineText field's id, so the match is by
            // suffix; First throws if the page has no such input.
            var field = edit.Document.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("Field" + Form.Field["SingleLineText"])).GetAttributeValue("name", "");
            // The files dictionary goes straight to Submit; when it is null, no upload is sent.
            return edit.Submit(button, new() { [field] = "Professor" }, files);
        }

        public Chain(int position)
        {
            // Names come from NewLogin, so each Chain gets its own department and division.
            DepartmentId = Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Dept") });
            DivisionId = Db.Insert("INSERT INTO Divisions (Name, Active, DepartmentId) VALUES (@name, 1, @DepartmentId)", new { name = Db.NewLogin("Div"), DepartmentId });
            Chair = Db.NewLogin("chair"); Chief = Db.NewLogin("chief"); Faculty = Db.NewLogin("fac");
            ChairId = Db.User(Chair, "Department Chair", departmentId: DepartmentId);
            // The delegate links run from faculty to chief to chair, matching the workflow steps
            // below.
            ChiefId = Db.User(Chief, "Division Chief", departmentId: DepartmentId, divisionId: DivisionId, primaryDelegateId: ChairId);
            FacultyId = Db.User(Faculty, "Faculty", departmentId: DepartmentId, divisionId: DivisionId, primaryDelegateId: ChiefId);
            int step = 1;
            // The post-increment gives step 1 to the faculty member, step 2 to the chief and step
            // 3 to the chair.
            foreach (var stepUser in new[] { FacultyId, ChiefId, ChairId }) Data.WorkflowStep(FacultyId, step++, stepUser);
            Form = Data.Evaluation(DepartmentId, Year);
            Db.Execute("UPDATE Evaluations SET Status = 'Active' WHERE Id = @EvaluationId", new { Form.EvaluationId });
            // Position 1 gives a "Not Started" response at task Submit, on the faculty member's
            // step; any other value, such as 2, gives a "Submitted" response at task Review. The
            // position itself is passed as the last argument.
            ResponseId = Data.Response(Form.EvaluationId, FacultyId, position == 1 ? "Not Started" : "Submitted", position == 1 ? "Submit" : "Review", position);
        }

        /// <summary>
        /// Single throws unless exactly one row has this id.
        /// </summary>
        public Dictionary<string, object> Stored() =>
            Db.Rows("SELECT WorkflowPosition, WorkflowTask, Status, SubmittedAt, CvStatus, CvFileName FROM Responses WHERE Id = @ResponseId", new { ResponseId }).Single();

        public Browser SignedIn(string login)
        {
            var browser = new Browser();
            browser.SignIn(login);
            return browser;
        }
    }

    [Fact]
    public void AuthenticationPluginRefusesAFacultyMemberWithoutADelegate()
    {
        var chain = new Chain(1);
        var alone = Db.NewLogin("fac");
        // No primaryDelegateId is given, so this faculty member has no delegate, unlike the
        // chain's faculty member in the same division.
        Db.User(alone, "Faculty", departmentId: chain.DepartmentId, divisionId: chain.DivisionId);

        var refused = new Browser().SignIn(alone);
        var admitted = new Browser().SignIn(chain.Faculty);

        Assert.EndsWith("/Error.aspx", refused.Url.AbsolutePath);
        Assert.EndsWith("/FacultyProfile.aspx", admitted.Url.AbsolutePath);
    }

    [Fact]
    public void NavigationPluginSendsCentralOfficeToTheSystemQueue()
    {
        var login = Db.NewLogin("co");
        Db.User(login, "Central Office");

        var start = new Browser().SignIn(login);

        Assert.EndsWith("/SystemQueue.aspx", start.Url.AbsolutePath);
    }

    private static Page Queue(Browser browser, string show)
    {
        var queue = browser.Get("DelegateQueue.aspx");
        // The option's value is looked up by its visible text; Single throws if that text is
        // missing or repeated.
        var option = queue.Find("ddlShow").Descendants("option").Single(o => o.InnerText == show).GetAttributeValue("value", "");
        // The year and an empty display name go in with the filter button.
        return queue.Submit("btnFilter", new() { ["ddlShow"] = option, ["ddlEvaluationYear"] = Year.ToString(), ["tbDisplayName"] = "" });
    }

    [Fact]
    public void QueuePluginListsTheDivisionChiefsResponsesAtHisStepUnlessAllAreShown()
    {
        var atChief = new Chain(2);
        var second = Db.NewLogin("fac");
        int secondId = Db.User(second, "Faculty", departmentId: atChief.DepartmentId, divisionId: atChief.DivisionId, primaryDelegateId: atChief.ChiefId);
        // This faculty member has workflow steps only at 1 and 2, and the response below uses the
        // helper's default arguments instead of a position. The assertions expect it under All but
        // not under Action Required.
        Data.WorkflowStep(secondId, 1, secondId);
        Data.WorkflowStep(secondId, 2, atChief.ChiefId);
        Data.Response(atChief.Form.EvaluationId, secondId);
        // This chain has its own department and chief, so its faculty member must not appear in
        // the first chief's queue even under All.
        var elsewhere = new Chain(2);
        var browser = atChief.SignedIn(atChief.Chief);

        var actionRequired = Queue(browser, "Action Required");
        var all = Queue(browser, "All");

        Assert.Contains(atChief.Faculty, actionRequired.Text);
        Assert.DoesNotContain(second, actionRequired.Text);
        Assert.Contains(atChief.Faculty, all.Text);
        Assert.Contains(second, all.Text);
        Assert.DoesNotContain(elsewhere.Faculty, all.Text);
    }

    [Fact]
    public void WorkflowPluginSubmitsTheResponseToTheViceChairAndNotesWhen()
    {
        var chain = new Chain(1);
        var browser = chain.SignedIn(chain.Faculty);

        // The edit page is loaded before saving only to read the submit button's label; SaveEdit
        // loads its own copy.
        var edit = browser.Get($"EditResponse.aspx?responseId={chain.ResponseId}");
        chain.SaveEdit(browser, "btnSubmitAction");

        var stored = chain.Stored();
        Assert.Contains("Submit To Vice Chair", edit.Html);
        // Submitting moves the response from position 1 to 2, the chief's step.
        Assert.Equal(2, stored["WorkflowPosition"]);
        Assert.Equal("Review", stored["WorkflowTask"]);
        Assert.NotNull(stored["SubmittedAt"]);
    }

    [Fact]
    public void PrivilegeManagerLetsTheStepsReviewerViewTheResponseAndTurnsOthersAway()
    {
        var chain = new Chain(2);
        var outsider = Db.NewLogin("fac");
        // This user is a chair in the same department but holds none of the faculty member's
        // workflow steps.
        Db.User(outsider, "Department Chair", departmentId: chain.DepartmentId);

        var reviewer = chain.SignedIn(chain.Chief).Get($"ViewResponse.aspx?responseId={chain.ResponseId}");
        var turnedAway = chain.SignedIn(outsider).Get($"ViewResponse.aspx?responseId={chain.ResponseId}");

        Assert.EndsWith("/ViewResponse.aspx", reviewer.Url.AbsolutePath);
        Assert.Contains(chain.Faculty, reviewer.Text);
        // The check only requires that the outsider ended up somewhere other than
        // ViewResponse.aspx, not on which page.
        Assert.DoesNotContain("/ViewResponse.aspx", turnedAway.Url.AbsolutePath);
    }

    [Fact]
    public void AssessmentsPluginAsksTheReviewerGalroviasThreeQuestions()
    {
        var chain = new Chain(2);
        var browser = chain.SignedIn(chain.Chief);
        var page = browser.Get($"ViewResponse.aspx?responseId={chain.ResponseId}");

        Assert.Contains("description of roles and responsibilities", page.Text);
        // The save button is submitted without overriding any field; each stored answer must then
        // be a JSON array whose first element is "agree".
        page.Submit("btnSaveTop");

        var stored = Db.Rows("SELECT AnswerToQuestion01, AnswerToQuestion03 FROM Assessments WHERE ResponseId = @ResponseId AND UserId = @ChiefId", new { chain.ResponseId, chain.ChiefId }).Single();
        Assert.StartsWith("[\"agree\",", (string)stored["AnswerToQuestion01"]);
        Assert.StartsWith("[\"agree\",", (string)stored["AnswerToQuestion03"]);
    }

    [Fact]
    public void FileStoreKeepsTheUploadedCurriculumVitaeForDownload()
    {
        var chain = new Chain(1);
        var browser = chain.SignedIn(chain.Faculty);
        var data = Encoding.UTF8.GetBytes("curriculum vitae " + Guid.NewGuid());

        // This is a save, not a submit, so the response stays at position 1 and the CV status is
        // expected to be UploadedIncomplete.
        chain.SaveEdit(browser, "btnSaveTop", new() { ["fuCurriculumVitae"] = ("cv.pdf", data) });

        var stored = chain.Stored();
        Assert.Equal("UploadedIncomplete", stored["CvStatus"]);
        Assert.Equal(data, browser.Get($"CvFileDownload.ashx?responseId={chain.ResponseId}").Body);
    }
}
