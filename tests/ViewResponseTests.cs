/*
 * Exercises the response view, print page, comment actions and file downloads end to end: each
 * test builds its own data through `Scenario`, signs a `Browser` in as the chair, an administrator
 * or an outsider, then requests pages or posts forms. Checks are made against the rendered HTML
 * and against rows read back with `Db`. Logins and department names come from `Db.NewLogin`, so
 * every test works on fresh records and no test depends on another's data or order.
 */
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// ViewResponse.aspx as a chair opens a faculty member's submitted response (Partners plugins): the form objects in
/// view mode, past evaluations, assessments, comments through HttpActionHandler.aspx, addenda, printing.
/// </summary>
public class ViewResponseTests
{
    /// <summary>A faculty member whose Primary workflow is the member (position 1) then the chair (position 2), an
    /// evaluation with a form object of each kind (Data.Evaluation), and the member's response submitted to the chair
    /// with a few values.</summary>
    private class Scenario
    {
        /// <summary>
        /// Logins of the two users built by the constructor, used by tests to sign in and to look
        /// for the member's name on pages.
        /// </summary>
        public string FacultyLogin, ChairLogin;
        /// <summary>
        /// Ids of the rows the constructor inserts; tests use them in URLs, in posted JSON and in
        /// the `WHERE` clauses of read-backs.
        /// </summary>
        public int FacultyId, ChairId, EvaluationId, ResponseId;

        /// <summary>
        /// The default position 2 puts the response at the chair's step; passing 1 leaves it with
        /// the member, so the chair may view it but not act on it.
        /// </summary>
        public Scenario(int workflowPosition = 2)
        {
            // The department name goes through `Db.NewLogin` as well, so repeated runs do not
            // reuse a department and its users stay separate.
            int departmentId = Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Department ") });
            FacultyLogin = Db.NewLogin("faculty");
            ChairLogin = Db.NewLogin("chair");
            FacultyId = Db.User(FacultyLogin, "Faculty", "Fay", departmentId: departmentId, email: "fay@example.org");
            ChairId = Db.User(ChairLogin, "Department Chair", "Carl", departmentId: departmentId);
            // Step 1 belongs to the member and step 2 to the chair; with only two steps, moving on
            // from the chair's step completes the response.
            Data.WorkflowStep(FacultyId, 1, FacultyId);
            Data.WorkflowStep(FacultyId, 2, ChairId);
            // `form.Field` and `form.Choice` map names to the inserted ids, and `Value` below
            // looks fields up by these names.
            var form = Data.Evaluation(departmentId);
            EvaluationId = form.EvaluationId;
            ResponseId = Response(EvaluationId, "Submitted", workflowPosition);
            // Copies `FieldId` and `ObjectId` out of `FormFields` with `INSERT ... SELECT`, so
            // each value is tied to the form object that owns the field; a field id with no
            // `FormFields` row would insert nothing.
            void Value(string field, string text, int? choiceId = null, bool? boolValue = null) =>
                Db.Insert(@"INSERT INTO ResponseValues (ResponseId, FieldId, FormObjectId, EvaluationId, StringValue, ChoiceId, BoolValue)
                            SELECT @ResponseId, FieldId, ObjectId, @EvaluationId, @text, @choiceId, @boolValue FROM FormFields WHERE FieldId = @fieldId",
                    new { ResponseId, EvaluationId, text, choiceId, boolValue, fieldId = form.Field[field] });
            Value("SingleLineText", "Associate Professor of Anatomy");
            Value("ParagraphText", "I taught gross anatomy to first-year students.");
            // A drop-down value carries both the choice's text and its `ChoiceId`; the view test
            // expects the field to show "Professor".
            Value("DropDown", "Professor", form.Choice["Professor"]);
        }

        /// <summary>
        /// Always a Primary response in the Review task, with the hospital title "Associate
        /// Physician" that the view and print tests look for. `workflowPosition` is nullable
        /// because a completed response sits at no step.
        /// </summary>
        public int Response(int evaluationId, string status, int? workflowPosition = 2) =>
            Db.Insert(@"INSERT INTO Responses (ResponseType, Status, WorkflowPosition, WorkflowTask, HospitalTitle, Division, EvaluationId, UserId)
                        VALUES ('Primary', @status, @workflowPosition, 'Review', 'Associate Physician', 'Cardiology', @evaluationId, @FacultyId)",
                new { status, workflowPosition, evaluationId, FacultyId });

        /// <summary>
        /// `Single` throws unless exactly one row matches, so a missing or duplicated response
        /// fails the test here.
        /// </summary>
        public Dictionary<string, object> Stored() =>
            Db.Rows("SELECT Status, WorkflowPosition, WorkflowTask FROM Responses WHERE Id = @ResponseId", new { ResponseId }).Single();
    }

    /// <summary>The text a form object's view shows in its field, by the object's CSS class.</summary>
    private static string FieldText(Page page, string objectClass) =>
        page.Document.DocumentNode.SelectSingleNode($"//div[contains(@class,'{objectClass}')]//div[@class='field']").InnerText.Trim();

    [Fact]
    public void ChairOpensTheSubmittedResponseAndSeesItsValues()
    {
        var scenario = new Scenario();
        var browser = new Browser();
        browser.SignIn(scenario.ChairLogin);

        // A chair of the member's own department, at the workflow step that names them, is allowed
        // to view the response.
        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");

        // Besides the OK status, the charset must be utf-8 and the page must carry the expected
        // phrase, which contains a curly apostrophe.
        Assert.Equal(System.Net.HttpStatusCode.OK, page.Status);
        Assert.Equal("utf-8", page.Response.Content.Headers.ContentType.CharSet);
        Assert.Contains("the faculty member’s contributions", page.Text);
        Assert.Contains(scenario.FacultyLogin, page.Find("lblUsername").InnerText);
        Assert.Contains("Associate Physician", page.Text);
        Assert.Contains("Your title", page.Text);
        Assert.Contains("Associate Professor of Anatomy", page.Text);
        Assert.Contains("I taught gross anatomy to first-year students.", page.Text);
        // A drop-down's view shows the chosen option's text, not its id, so it is read out of that
        // object's field div.
        Assert.Equal("Professor", FieldText(page, "drop-down-object"));
        // The scenario gives the member no other response, so the past-evaluations list is empty.
        Assert.Contains("No past evaluations.", page.Text);
    }

    [Fact]
    public void ChairCompletesTheResponseWithTheWorkflowButton()
    {
        var scenario = new Scenario();
        var browser = new Browser();
        browser.SignIn(scenario.ChairLogin);
        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");

        // The chair holds the last of the two steps, so the forward button reads "Complete" rather
        // than naming a next step.
        Assert.Equal("Complete", page.Find("btnMoveNextTop").GetAttributeValue("value", ""));
        page.Submit("btnMoveNextTop");

        // Completing sets the status to Completed, clears `WorkflowPosition` and records an
        // "Approve Response" action under the chair's user id.
        var stored = scenario.Stored();
        Assert.Equal("Completed", stored["Status"]);
        Assert.Null(stored["WorkflowPosition"]);
        Assert.Equal("Approve Response", Db.Scalar("SELECT Action FROM WorkflowActions WHERE ResponseId = @ResponseId AND ActingUserId = @ChairId",
            new { scenario.ResponseId, scenario.ChairId }));
    }

    [Fact]
    public void ChairReturnsTheResponseToTheFacultyMember()
    {
        var scenario = new Scenario();
        var browser = new Browser();
        browser.SignIn(scenario.ChairLogin);
        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");

        // The drop-down picks whom the response goes back to, by user id; returning to the member
        // moves it to position 1 with the task "Revise".
        page.Submit("btnMovePreviousBottom", new() { ["ddlMovePreviousBottom"] = scenario.FacultyId.ToString() });

        var stored = scenario.Stored();
        Assert.Equal(1, stored["WorkflowPosition"]);
        Assert.Equal("Revise", stored["WorkflowTask"]);
    }

    [Fact]
    public void WorkflowButtonsFollowThePrivilegesAndTheAssessmentsValidation()
    {
        // Before the response reaches the chair's step the chair may view it, but not assess or move it.
        var early = new Scenario(workflowPosition: 1);
        var browser = new Browser();
        browser.SignIn(early.ChairLogin);
        var earlyPage = browser.Get($"ViewResponse.aspx?responseId={early.ResponseId}");
        Assert.Contains(early.FacultyLogin, earlyPage.Find("lblUsername").InnerText);
        // None of the workflow buttons, the Save button or the assessment answer list render while
        // the response is at position 1.
        Assert.Null(earlyPage.Find("btnMoveNextTop"));
        Assert.Null(earlyPage.Find("btnMovePreviousTop"));
        Assert.Null(earlyPage.Find("btnSaveTop"));
        Assert.Null(earlyPage.Find("ddlEditModeAnswers"));

        // At the chair's step, "do not agree" without details keeps the response where it is.
        var scenario = new Scenario();
        browser = new Browser();
        browser.SignIn(scenario.ChairLogin);
        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");
        // The answer "do not agree" with empty details fails validation, so the page comes back
        // with a message instead of moving the response.
        var refused = page.Submit("btnMoveNextTop", new() { ["ddlEditModeAnswers"] = "do not agree", ["tbEditModeDetails"] = "" });

        Assert.Contains("Please give the details of your answer.", refused.Text);
        // The refused move leaves the response at the chair's step, position 2.
        Assert.Equal(2, scenario.Stored()["WorkflowPosition"]);
    }

    [Fact]
    public void ChairFillsAndSavesTheAssessmentAndSeesItAgain()
    {
        var scenario = new Scenario();
        var browser = new Browser();
        browser.SignIn(scenario.ChairLogin);
        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");

        // Saving stores the assessment without moving the response.
        page.Submit("btnSaveTop", new() { ["ddlEditModeAnswers"] = "do not agree", ["tbEditModeDetails"] = "Teaching hours are missing." });

        var stored = Db.Rows("SELECT AnswerToQuestion03, UserId FROM Assessments WHERE ResponseId = @ResponseId", new { scenario.ResponseId });
        Assert.Single(stored);
        // The answer and its details are stored together as a JSON array in one column, in that
        // order, on a single assessment row owned by the chair.
        Assert.Equal("[\"do not agree\",\"Teaching hours are missing.\"]", stored[0]["AnswerToQuestion03"]);
        Assert.Equal(scenario.ChairId, stored[0]["UserId"]);
        // A fresh GET shows the stored answer as the selected option and the details as the text
        // box's content, so the save round-trips.
        var again = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");
        Assert.Equal("do not agree", again.Find("ddlEditModeAnswers").SelectSingleNode("option[@selected]").GetAttributeValue("value", ""));
        Assert.Contains("Teaching hours are missing.", again.Find("tbEditModeDetails").InnerText);
    }

    [Fact]
    public void AdministratorOpensTheResponseWithoutAnAssessmentOfTheirOwn()
    {
        var scenario = new Scenario();
        var browser = new Browser();
        browser.SignIn("admin");

        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");

        Assert.Equal(System.Net.HttpStatusCode.OK, page.Status);
        Assert.Contains(scenario.FacultyLogin, page.Find("lblUsername").InnerText);
        // The administrator sees the response, but with no assessment of their own the answer list
        // is not rendered.
        Assert.Null(page.Find("ddlEditModeAnswers"));
    }

    [Fact]
    public void FacultyMemberOutsideTheWorkflowIsTurnedAway()
    {
        var scenario = new Scenario();
        var otherLogin = Db.NewLogin("other");
        // A faculty user with no department and no workflow step for this member.
        Db.User(otherLogin, "Faculty");
        var browser = new Browser();
        browser.SignIn(otherLogin);

        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");
        var print = browser.Get($"PrintResponse.aspx?responseId={scenario.ResponseId}&mode=pdf");

        // The view page redirects to the error page.
        Assert.EndsWith("/Error.aspx", page.Url.AbsolutePath);
        Assert.Contains("You do not have permission to view this page.", page.Text);
        // The print page answers with its own refusal text instead, and the member's login must
        // not appear in it.
        Assert.Contains("You do not have permission to view this response.", print.Text);
        Assert.DoesNotContain(scenario.FacultyLogin, print.Text);
    }

    [Fact]
    public void ChairOpensThePrintPage()
    {
        var scenario = new Scenario();
        var browser = new Browser();
        browser.SignIn(scenario.ChairLogin);
        var view = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");

        // The link's `href` is HTML-encoded in the markup (a `&` in the query becomes `&amp;`), so
        // it is decoded before being requested.
        var print = browser.Get(System.Net.WebUtility.HtmlDecode(view.Find("hlCreatePdf").GetAttributeValue("href", "")));

        Assert.Equal(System.Net.HttpStatusCode.OK, print.Status);
        // The print page marks itself with the `print` class and repeats the header and field
        // values of the view page.
        Assert.Contains("class=\"print\"", print.Html);
        Assert.Contains(scenario.FacultyLogin, print.Find("lblUsername").InnerText);
        Assert.Contains("Associate Physician", print.Text);
        Assert.Equal("Associate Professor of Anatomy", FieldText(print, "single-line-text-object"));
    }

    [Fact]
    public void PastEvaluationsListTheMembersOtherResponsesWithLinks()
    {
        var scenario = new Scenario();
        // A closed evaluation from another year; `LastFormScopeUniqueId` is set to 0 only to fill
        // the column.
        var pastEvaluationId = Db.Insert("INSERT INTO Evaluations (Year, ReviewType, Status, LastFormScopeUniqueId) VALUES (2029, 'Primary', 'Closed', 0)");
        // The past response is Completed and at no workflow step, like one that has left the
        // workflow.
        var pastResponseId = scenario.Response(pastEvaluationId, "Completed", null);
        var browser = new Browser();
        browser.SignIn(scenario.ChairLogin);

        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");
        var past = page.Find("hlPastEvaluation");
        var opened = browser.Get(System.Net.WebUtility.HtmlDecode(past.GetAttributeValue("href", "")));

        // The link text combines the evaluation's year and review type with the response's status,
        // e.g. 2029, Primary and Completed give "2029 Primary (Completed)".
        Assert.Contains("2029 Primary (Completed)", past.InnerText);
        Assert.DoesNotContain("No past evaluations.", page.Text);
        // Following the link opens the view page of the past response, not of the current one.
        Assert.EndsWith($"/ViewResponse.aspx?responseId={pastResponseId}", opened.Url.PathAndQuery);
    }

    /// <summary>
    /// Adds the `action` key to the caller's dictionary before posting, so each call is passed a
    /// new dictionary.
    /// </summary>
    private static Page PostAction(Browser browser, string action, Dictionary<string, string> fields)
    {
        fields["action"] = action;
        return browser.Post("HttpActionHandler.aspx", fields);
    }

    [Fact]
    public void ChairAddsEditsAndAdministratorDeletesACommentThroughTheHttpActions()
    {
        var scenario = new Scenario();
        var chair = new Browser();
        chair.SignIn(scenario.ChairLogin);

        // Both the response and the comment are sent as JSON strings inside ordinary form fields.
        var created = PostAction(chair, "CreateComment", new()
        {
            ["response"] = $"{{\"Id\":{scenario.ResponseId}}}",
            ["comment"] = "{\"Direction\":\"Down\",\"Status\":\"Submitted\",\"Text\":\"A strong year.\"}"
        });
        // The handler answers with JSON whose `id` is the new comment's id.
        var commentId = System.Text.Json.JsonDocument.Parse(created.Html).RootElement.GetProperty("id").GetInt32();
        PostAction(chair, "UpdateComment", new() { ["comment"] = $"{{\"Id\":{commentId},\"Status\":\"Submitted\",\"Text\":\"A very strong year.\"}}" });

        var comment = Db.Rows("SELECT UserId, ResponseId, Direction, Status, Text FROM Comments WHERE Id = @commentId", new { commentId }).Single();
        Assert.Equal(scenario.ChairId, comment["UserId"]);
        Assert.Equal(scenario.ResponseId, comment["ResponseId"]);
        // Direction "Down" is stored as 1 and status "Submitted" as 2, so these asserts pin down
        // the mapping from names to numbers.
        Assert.Equal(1, comment["Direction"]);
        Assert.Equal(2, comment["Status"]);
        Assert.Equal("A very strong year.", comment["Text"]);
        // Create and update each add a revision, so the first and the edited text both remain in
        // `CommentRevisions`, in insertion order.
        Assert.Equal(new object[] { "A strong year.", "A very strong year." },
            Db.Rows("SELECT Text FROM CommentRevisions WHERE CommentId = @commentId ORDER BY Id", new { commentId }).Select(r => r["Text"]));

        var admin = new Browser();
        admin.SignIn("admin");
        PostAction(admin, "DeleteComment", new() { ["commentId"] = commentId.ToString() });

        // Deleting as administrator removes the comment together with all its revisions.
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Comments WHERE Id = @commentId", new { commentId })));
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM CommentRevisions WHERE CommentId = @commentId", new { commentId })));
    }

    [Fact]
    public void CommentRulesOfTheHttpActions()
    {
        var scenario = new Scenario();
        var chair = new Browser();
        chair.SignIn(scenario.ChairLogin);
        var created = PostAction(chair, "CreateComment", new()
        {
            ["response"] = $"{{\"Id\":{scenario.ResponseId}}}",
            ["comment"] = "{\"Direction\":\"Up\",\"Status\":\"Submitted\",\"Text\":\"Submitted text.\"}"
        });
        var commentId = System.Text.Json.JsonDocument.Parse(created.Html).RootElement.GetProperty("id").GetInt32();

        // A submitted comment keeps its text when a later revision is only saved; the revision is kept.
        PostAction(chair, "UpdateComment", new() { ["comment"] = $"{{\"Id\":{commentId},\"Status\":\"Saved\",\"Text\":\"Draft text.\"}}" });
        // Only a System Administrator deletes.
        var refused = PostAction(chair, "DeleteComment", new() { ["commentId"] = commentId.ToString() });

        // The comment row keeps the submitted text even though a later revision was posted.
        Assert.Equal("Submitted text.", Db.Scalar("SELECT Text FROM Comments WHERE Id = @commentId", new { commentId }));
        // Revisions by id show status 2 (Submitted) and then 1 (Saved): the saved draft is kept as
        // a revision only.
        Assert.Equal(new object[] { 2, 1 }, Db.Rows("SELECT Status FROM CommentRevisions WHERE CommentId = @commentId ORDER BY Id", new { commentId }).Select(r => r["Status"]));
        // The chair's delete is refused with an empty body, and the comment text checked above is
        // still there.
        Assert.Equal("", refused.Html);

        // SaveComment makes a comment when given no id, and changes the text of the one it is given.
        var saved = PostAction(chair, "SaveComment", new()
        {
            ["response"] = $"{{\"Id\":{scenario.ResponseId}}}",
            ["comment"] = "{\"Id\":0,\"Direction\":\"Down\",\"Text\":\"First.\"}"
        });
        // `Id` 0 in the posted comment makes `SaveComment` create a comment and return its id.
        var savedId = System.Text.Json.JsonDocument.Parse(saved.Html).RootElement.GetProperty("id").GetInt32();
        PostAction(chair, "SaveComment", new()
        {
            ["response"] = $"{{\"Id\":{scenario.ResponseId}}}",
            ["comment"] = $"{{\"Id\":{savedId},\"Direction\":\"Down\",\"Text\":\"Second.\"}}"
        });
        // Selecting by the chair's `UserId` as well checks that the second save changed the
        // chair's comment in place rather than adding another.
        Assert.Equal("Second.", Db.Scalar("SELECT Text FROM Comments WHERE Id = @savedId AND UserId = @ChairId", new { savedId, scenario.ChairId }));
    }

    [Fact]
    public void AddendumIsListedAndDownloadsByteForByte()
    {
        var scenario = new Scenario();
        // The bytes include 0x00 and 0xFF, so a download that stops at a zero byte or re-encodes
        // the body as text would fail the byte comparison.
        var data = new byte[] { 0x25, 0x50, 0x44, 0x46, 0x00, 0xFF, 0x10, 0x80 };
        // `Size` 8 is the length of `data`.
        var addendumId = Db.Insert(@"INSERT INTO ResponseAddenda (ResponseId, Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt)
                                     VALUES (@ResponseId, 'addendum.pdf', '.pdf', 'application/pdf', 8, @data, GETDATE(), GETDATE())",
            new { scenario.ResponseId, data });
        var browser = new Browser();
        browser.SignIn(scenario.ChairLogin);

        var page = browser.Get($"ViewResponse.aspx?responseId={scenario.ResponseId}");
        var link = page.Find("hlView");
        // The download link is HTML-encoded in the page like the print link, so it is decoded
        // before the request.
        var download = browser.Get(System.Net.WebUtility.HtmlDecode(link.GetAttributeValue("href", "")));
        // Adding 1000 to the id gives an addendum that does not exist for this response; it must
        // give 404.
        var missing = browser.Get($"ResponseAddendumDownload.ashx?responseId={scenario.ResponseId}&addendumId={addendumId + 1000}");

        Assert.Equal("addendum.pdf", link.InnerText);
        Assert.Null(page.Find("fuAddendum")); // Partners grants no one ManageAddenda: no upload
        Assert.Equal(data, download.Body);
        Assert.Equal("application/pdf", download.Response.Content.Headers.ContentType.MediaType);
        Assert.Equal(System.Net.HttpStatusCode.NotFound, missing.Status);
        // A `Browser` that never signed in is redirected to the error page instead of receiving
        // the file.
        Assert.EndsWith("/Error.aspx", new Browser().Get($"ResponseAddendumDownload.ashx?responseId={scenario.ResponseId}&addendumId={addendumId}").Url.AbsolutePath);
    }

    [Fact]
    public void AssessmentAttachmentDownloadsByteForByte()
    {
        var scenario = new Scenario();
        var data = new byte[] { 1, 2, 3, 0, 254, 255 };
        // The assessment is inserted directly, owned by the chair, without going through the page.
        var assessmentId = Db.Insert("INSERT INTO Assessments (ResponseId, UserId, CreatedOn, ModifiedOn) VALUES (@ResponseId, @ChairId, GETDATE(), GETDATE())",
            new { scenario.ResponseId, scenario.ChairId });
        // The field type is stored as the full class name of the file-upload field, and the
        // download is looked up through it.
        var fieldId = Db.Insert("INSERT INTO FormFields (FieldType, Name, Position) VALUES ('SelfEvaluation.Domain.Entities.FormObjects.FileUploadField', 'evidence', 0)");
        var valueId = Db.Insert("INSERT INTO AssessmentValues (AssessmentId, FieldId, EvaluationId) VALUES (@assessmentId, @fieldId, @EvaluationId)",
            new { assessmentId, fieldId, scenario.EvaluationId });
        // `Size` 6 is the length of `data`.
        Db.Execute(@"INSERT INTO AssessmentAttachments (AssessmentValueId, Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt)
                     VALUES (@valueId, 'evidence.bin', '.bin', 'application/octet-stream', 6, @data, GETDATE(), GETDATE())", new { valueId, data });
        var browser = new Browser();
        browser.SignIn(scenario.ChairLogin);

        // The attachment is found by assessment id and field id together, with no attachment id in
        // the URL.
        var download = browser.Get($"AssessmentAttachmentDownload.ashx?assessmentId={assessmentId}&fieldId={fieldId}");
        var missing = browser.Get($"AssessmentAttachmentDownload.ashx?assessmentId={assessmentId}&fieldId={fieldId + 1000}");

        Assert.Equal(data, download.Body);
        // The file name travels in the Content-Disposition header.
        Assert.Contains("evidence.bin", download.Response.Content.Headers.ContentDisposition.ToString());
        var outsider = Db.NewLogin("other");
        Db.User(outsider, "Faculty");
        var otherBrowser = new Browser();
        otherBrowser.SignIn(outsider);
        // A signed-in user outside the workflow is redirected to the error page rather than given
        // the file.
        Assert.EndsWith("/Error.aspx", otherBrowser.Get($"AssessmentAttachmentDownload.ashx?assessmentId={assessmentId}&fieldId={fieldId}").Url.AbsolutePath);
        // A field id with no attachment for this assessment gives 404, after the outsider check
        // above.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, missing.Status);
    }
}
