/*
 * Drives a faculty member's screens end to end through a signed-in Browser, and reads results both
 * from the returned HTML and straight from the database through Db. Most tests build their own
 * Editing fixture, whose constructor creates a member, an evaluation form and a response and then
 * signs in, so tests share no rows. Pages are fetched with Get and posted with Submit or PostBack.
 * The stored values of the same response are then compared with what was posted. The last two
 * tests use an administrator or a separate faculty login on Restore.aspx instead of the fixture.
 */
using System.Text;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// Faculty screens with the Partners plugins: FacultyProfile, EditResponse with every form-object view, the response
/// attachment and CV downloads, the submit and recall moves of the workflow plugin, and Restore.
/// </summary>
public class FacultyTests
{
    /// <summary>A faculty member signed in, with a response to an evaluation holding one form object of each kind.</summary>
    private class Editing
    {
        public Browser Browser = new Browser();
        /// <summary>
        /// Holds the member's login, user, department and delegate ids; the submit test compares
        /// the workflow action's TargetUserId with this DelegateId.
        /// </summary>
        public Data.Faculty Faculty = Data.FacultyWithDelegate();
        public Data.Form Form;
        public int ResponseId;
        public Page Start;

        public Editing()
        {
            // The order matters: the form needs the member's department, the response needs both
            // the form's evaluation and the member, and sign-in comes last so the landing page
            // already lists that response.
            Form = Data.Evaluation(Faculty.DepartmentId);
            ResponseId = Data.Response(Form.EvaluationId, Faculty.UserId);
            // Start keeps the page the sign-in lands on, which the first test expects to be
            // FacultyProfile.aspx.
            Start = Browser.SignIn(Faculty.Login);
        }

        /// <summary>
        /// Every call fetches a fresh page, so assertions made after a save see what the server now
        /// stores rather than the posted page.
        /// </summary>
        public Page Edit() => Browser.Get("EditResponse.aspx?responseId=" + ResponseId);

        /// <summary>
        /// Turns a field name of Data.Evaluation's form into the editor's control id, e.g. a field
        /// id of 57 gives Field57; a name the form lacks throws KeyNotFoundException.
        /// </summary>
        public string Field(string name) => "Field" + Form.Field[name];

        /// <summary>
        /// Reads every stored value of this response straight from ResponseValues, bypassing the
        /// page, so a test can check what a save actually wrote.
        /// </summary>
        public List<Dictionary<string, object>> Values() =>
            Db.Rows("SELECT FieldId, StringValue, BoolValue, ChoiceId FROM ResponseValues WHERE ResponseId = @ResponseId", new { ResponseId });

        /// <summary>
        /// Picks one column of the single stored row for the named field; Single throws when the
        /// field has no row or more than one, so a test expecting absence goes through Values
        /// instead.
        /// </summary>
        public object Value(string name, string column = "StringValue") =>
            Values().Single(v => Convert.ToInt32(v["FieldId"]) == Form.Field[name])[column];

        /// <summary>
        /// The response row itself; later tests read Status, WorkflowPosition, WorkflowTask,
        /// ShownAutoSaveMessage and CvFileName from it.
        /// </summary>
        public Dictionary<string, object> Response() =>
            Db.Rows("SELECT * FROM Responses WHERE Id = @ResponseId", new { ResponseId }).Single();
    }

    /// <summary>
    /// Gives the input's value attribute, or null when it has none; the control must exist, because
    /// Find returns null for an absent id.
    /// </summary>
    private static string InputValue(Page page, string controlId) => page.Find(controlId).GetAttributeValue("value", null);

    [Fact]
    public void FacultyProfileListsTheMembersResponsesWithTheirLinks()
    {
        var editing = new Editing();

        // The landing page is used as it is, with no extra request for the profile.
        var profile = editing.Start;

        Assert.EndsWith("/FacultyProfile.aspx", profile.Url.AbsolutePath);
        Assert.Contains(editing.Faculty.Login, profile.Text);
        Assert.Contains("Not Started", profile.Text);
        // A plain faculty member is expected to get no delegate queue link.
        Assert.Null(profile.Find("hlDelegateQueueLink"));
        // rgRow marks a data row of the profile's grid; the first such row is this response, the
        // fixture member's only one.
        var row = profile.Document.DocumentNode.SelectSingleNode("//tr[@class='rgRow']");
        Assert.Contains("2031", row.InnerText);
        Assert.Contains("href=\"EditResponse.aspx?responseId=" + editing.ResponseId + "\"", row.InnerHtml);
        Assert.Contains("href=\"ViewResponse.aspx?responseId=" + editing.ResponseId + "\"", row.InnerHtml);
        Assert.Contains("CV Not Uploaded", row.InnerHtml);
        // Recall appears only after the response has been submitted, as the submit test shows.
        Assert.DoesNotContain("Recall", row.InnerText);
    }

    [Fact]
    public void EnteredValuesAreSavedAndShownAgainOnTheNextVisit()
    {
        var editing = new Editing();
        var edit = editing.Edit();
        Assert.Contains("Faculty Self-Evaluation 2030 - 2031", edit.Text);
        Assert.Contains("Please answer every question.", edit.Text);
        // The submit button's caption names the reviewer the response goes to next.
        Assert.Contains("Submit To Division Chief", InputValue(edit, "btnSubmitTop"));

        // Only the listed fields are posted: Checkbox1 is left out, which is how an unticked box
        // arrives, and the paragraph text carries markup to check that it is stored literally.
        var saved = edit.Submit("btnSaveTop", new()
        {
            [editing.Field("SingleLineText")] = "Associate Professor",
            [editing.Field("EmailAddress")] = "me@example.org",
            [editing.Field("ParagraphText")] = "I taught <b>two</b> courses.",
            [editing.Field("DropDown")] = editing.Form.Choice["Professor"].ToString(),
            [editing.Field("Checkbox2")] = "on",
            [editing.Field("CheckedParagraphText")] = "Admissions committee",
            [editing.Field("Table0")] = "Anatomy",
            [editing.Field("Table1")] = "40",
        });

        Assert.Equal(System.Net.HttpStatusCode.OK, saved.Status);
        var again = editing.Edit();
        Assert.Equal("Associate Professor", InputValue(again, editing.Field("SingleLineText")));
        Assert.Equal("me@example.org", InputValue(again, editing.Field("EmailAddress")));
        // The textarea's text comes back HTML-encoded, so it is decoded and trimmed before being
        // compared with the posted markup.
        Assert.Equal("I taught <b>two</b> courses.", System.Net.WebUtility.HtmlDecode(again.Find(editing.Field("ParagraphText")).InnerText).Trim());
        Assert.Equal(editing.Form.Choice["Professor"].ToString(), again.Find(editing.Field("DropDown")).SelectSingleNode("option[@selected]").GetAttributeValue("value", null));
        Assert.False(again.Find(editing.Field("Checkbox1")).Attributes.Contains("checked"));
        Assert.True(again.Find(editing.Field("Checkbox2")).Attributes.Contains("checked"));
        // the checked paragraph's box counts as ticked when its text is filled in
        Assert.True(again.Find(editing.Field("CheckedParagraphCheckbox")).Attributes.Contains("checked"));
        Assert.Equal("Admissions committee", again.Find(editing.Field("CheckedParagraphText")).InnerText.Trim());
        Assert.Equal("Anatomy", InputValue(again, editing.Field("Table0")));
        Assert.Equal("40", InputValue(again, editing.Field("Table1")));

        // A save keeps the response editable: its status moves from Not Started, as the profile
        // showed, to In Progress.
        Assert.Equal("In Progress", editing.Response()["Status"]);
        // A drop-down answer is stored twice, as the choice's text in StringValue and as its id in
        // ChoiceId.
        Assert.Equal("Professor", editing.Value("DropDown"));
        Assert.Equal(editing.Form.Choice["Professor"], Convert.ToInt32(editing.Value("DropDown", "ChoiceId")));
        // A ticked checkbox stores its label text, here Clinical, not the posted on.
        Assert.Equal("Clinical", editing.Value("Checkbox2"));
        // An unticked box writes no row at all, so its absence is checked through Values, because
        // Value would throw.
        Assert.DoesNotContain(editing.Values(), v => Convert.ToInt32(v["FieldId"]) == editing.Form.Field["Checkbox1"]);

        // an answer whose choice is deactivated afterwards is still offered and chosen
        Db.Execute("UPDATE Choices SET Active = 0 WHERE ChoiceId = @id", new { id = editing.Form.Choice["Professor"] });
        // The page is fetched after the choice is deactivated, so the selected option must come
        // from the stored ChoiceId and not from the list of active choices.
        Assert.Equal(editing.Form.Choice["Professor"].ToString(), editing.Edit().Find(editing.Field("DropDown")).SelectSingleNode("option[@selected]").GetAttributeValue("value", null));
    }

    [Fact]
    public void RequiredFieldIsMarkedButTheSaveDoesNotCheckIt()
    {
        // EditResponse and the views mark a required object with the indicator; no server code refuses it empty.
        var editing = new Editing();
        var edit = editing.Edit();
        // The input sits two levels below the element that holds the label text and the indicator
        // span.
        var label = edit.Find(editing.Field("SingleLineText")).ParentNode.ParentNode;
        Assert.Contains("Your title<span class=\"required-indicator\">*</span>", label.InnerHtml);

        // The required field is posted empty, and the save is still accepted.
        edit.Submit("btnSaveTop", new() { [editing.Field("SingleLineText")] = "" });

        Assert.Equal("In Progress", editing.Response()["Status"]);
        // The stored value may be null or empty; either passes.
        Assert.True(string.IsNullOrEmpty((string)editing.Value("SingleLineText")));
    }

    [Fact]
    public void ParagraphTextLostByTheFormIsRestoredFromTheSavedValues()
    {
        var editing = new Editing();
        editing.Edit().Submit("btnSaveTop", new() { [editing.Field("ParagraphText")] = "My teaching" });

        // The paragraph is posted empty on purpose; the stored text survives while the other field
        // is still saved.
        editing.Edit().Submit("btnSaveTop", new() { [editing.Field("ParagraphText")] = "", [editing.Field("SingleLineText")] = "Professor" });

        Assert.Equal("My teaching", editing.Value("ParagraphText"));
        Assert.Equal("Professor", editing.Value("SingleLineText"));
        // Exactly one audit entry is expected: the first save had nothing to restore, and only the
        // second one did.
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM AuditEntries WHERE UserId = @UserId AND Action = 'RestoreResponseValues'", new { editing.Faculty.UserId })));
    }

    [Fact]
    public void LastYearsAnswersFillTheFormOfANewResponse()
    {
        var editing = new Editing();
        // An older evaluation of the same department, whose completed response supplies last
        // year's answers.
        var lastYear = Data.Evaluation(editing.Faculty.DepartmentId, 2030);
        int lastResponseId = Data.Response(lastYear.EvaluationId, editing.Faculty.UserId, "Completed", null, null);
        // Writes a value straight into last year's response; the INSERT ... SELECT copies the
        // field's ObjectId from FormFields, so the row is tied to its form object like the values
        // the editor writes.
        void LastValue(string field, string text, int? choiceId = null, bool? boolValue = null) =>
            Db.Insert(@"INSERT INTO ResponseValues (ResponseId, FieldId, FormObjectId, EvaluationId, StringValue, ChoiceId, BoolValue)
                        SELECT @lastResponseId, FieldId, ObjectId, @evaluationId, @text, @choiceId, @boolValue FROM FormFields WHERE FieldId = @fieldId",
                new { lastResponseId, evaluationId = lastYear.EvaluationId, text, choiceId, boolValue, fieldId = lastYear.Field[field] });
        LastValue("SingleLineText", "Assistant Professor");
        LastValue("DropDown", "Professor", lastYear.Choice["Professor"]);
        LastValue("Checkbox1", "Research", null, true);
        LastValue("Table3", "12");
        LastValue("FileUpload", null); // no file was uploaded last year
        var edit = editing.Edit();
        // The offer window is visible before any choice is made, and the alternative button
        // btnUsePrimary is not offered here.
        Assert.DoesNotContain("display:none", edit.Find("rwAutoPopulate").GetAttributeValue("style", ""));
        Assert.Null(edit.Find("btnUsePrimary"));

        // The button is posted with no field values, and the returned page is filled from last
        // year's values and no longer offers the window.
        var filled = edit.Submit("btnUseLastYearAction");

        Assert.Null(filled.Find("rwAutoPopulate"));
        Assert.Contains("value=\"Assistant Professor\"", filled.Html);
        Assert.Contains("value=\"12\"", filled.Html);
        // Saving the filled page writes the copied values to this year's response.
        filled.Submit("btnSaveTop");
        Assert.Equal("Assistant Professor", editing.Value("SingleLineText"));
        // The stored ChoiceId is this year's Professor choice and not last year's, so a copied
        // drop-down answer is mapped onto the current form.
        Assert.Equal(editing.Form.Choice["Professor"], Convert.ToInt32(editing.Value("DropDown", "ChoiceId")));
        Assert.Equal(true, editing.Value("Checkbox1", "BoolValue"));
        Assert.Equal("12", editing.Value("Table3"));
    }

    [Fact]
    public void AutoSavePostSavesTheValuesAndAnswersWithJson()
    {
        var editing = new Editing();

        // A post with no button but with action=SaveValues is the auto-save request; the answer is
        // JSON rather than a page.
        var answer = editing.Edit().Submit(null, new() { ["action"] = "SaveValues", [editing.Field("SingleLineText")] = "Lecturer" });

        Assert.Contains("\"status\": \"ok\"", answer.Html);
        Assert.Contains("\"message\": \"Response saved successfully\"", answer.Html);
        Assert.Equal("Lecturer", editing.Value("SingleLineText"));
        // The flag records on the response that the auto-save message has been shown.
        Assert.Equal(true, editing.Response()["ShownAutoSaveMessage"]);
    }

    [Fact]
    public void UploadedFileIsDownloadedByteForByteAndKeptOnTheNextSave()
    {
        var editing = new Editing();
        // A fresh GUID makes the bytes unique, so the byte comparison of the download cannot match
        // another test's file.
        var data = Encoding.UTF8.GetBytes("%PDF-1.4 attachment " + Guid.NewGuid());
        var field = editing.Field("FileUpload");

        // The second argument is null because no plain fields are posted; the third maps the file
        // input to a file name and its bytes.
        editing.Edit().Submit("btnSaveTop", null, new() { [field] = ("publications.pdf", data) });

        var edit = editing.Edit();
        // The href comes back with its & written as an entity, so it is decoded before it is used
        // as a relative URL.
        var link = System.Net.WebUtility.HtmlDecode(edit.Document.DocumentNode.SelectSingleNode("//a[@class='download-link']").GetAttributeValue("href", null));
        Assert.Equal("ResponseAttachmentDownload.ashx?responseId=" + editing.ResponseId + "&fieldId=" + editing.Form.Field["FileUpload"], link);
        var download = editing.Browser.Get(link);
        Assert.Equal(data, download.Body);
        Assert.Equal("application/pdf", download.Response.Content.Headers.ContentType.MediaType);
        Assert.Contains("publications.pdf", download.Response.Content.Headers.ContentDisposition.ToString());
        // The outsider is a faculty member with no tie to this response, signed in on a Browser of
        // their own.
        var outsider = Db.NewLogin("other");
        Db.User(outsider, "Faculty");
        var otherBrowser = new Browser();
        otherBrowser.SignIn(outsider);
        Assert.EndsWith("/Error.aspx", otherBrowser.Get(link).Url.AbsolutePath); // another member may not download it

        // Saving again from the earlier page without uploading again must keep both the stored
        // file name and the file's bytes.
        edit.Submit("btnSaveTop", new() { [editing.Field("SingleLineText")] = "Professor" });

        Assert.Equal("publications.pdf", editing.Value("FileUpload"));
        Assert.Equal(data, editing.Browser.Get(link).Body);
    }

    [Fact]
    public void MissingAttachmentOrCurriculumVitaeIsNotFound()
    {
        var editing = new Editing();

        // No file and no CV were uploaded for this response, so both handlers answer 404 rather
        // than an empty body.
        var attachment = editing.Browser.Get("ResponseAttachmentDownload.ashx?responseId=" + editing.ResponseId + "&fieldId=" + editing.Form.Field["FileUpload"]);
        var cv = editing.Browser.Get("CvFileDownload.ashx?responseId=" + editing.ResponseId);

        Assert.Equal(System.Net.HttpStatusCode.NotFound, attachment.Status);
        Assert.Equal(System.Net.HttpStatusCode.NotFound, cv.Status);
    }

    [Fact]
    public void CurriculumVitaeIsUploadedThroughTheFileStoreAndDownloaded()
    {
        var editing = new Editing();
        var data = Encoding.UTF8.GetBytes("curriculum vitae " + Guid.NewGuid());

        editing.Edit().Submit("btnSaveTop", null, new() { ["fuCurriculumVitae"] = ("cv.docx", data) });

        var response = editing.Response();
        // The stored name is built from the response id, the word cv, a number and the uploaded
        // extension, e.g. 12-cv-3.docx for response 12.
        Assert.Matches("^" + editing.ResponseId + "-cv-[0-9]+\\.docx$", (string)response["CvFileName"]);
        var link = editing.Edit().Find("hlCurriculumVitae").GetAttributeValue("href", null);
        Assert.Equal("CvFileDownload.ashx?responseId=" + editing.ResponseId, link);
        var download = editing.Browser.Get(link);
        Assert.Equal(data, download.Body);
        // The media type follows the .docx extension of the upload.
        Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", download.Response.Content.Headers.ContentType.MediaType);
        Assert.EndsWith("/Error.aspx", new Browser().Get(link).Url.AbsolutePath); // nor may anyone not signed in
        // The profile's icon titled CV Uploaded links to the same download.
        var profileLink = editing.Browser.Get("FacultyProfile.aspx").Document.DocumentNode.SelectSingleNode("//a[@title='CV Uploaded']");
        Assert.Equal(data, editing.Browser.Get(profileLink.GetAttributeValue("href", null)).Body);
    }

    [Fact]
    public void SubmittingMovesTheResponseToTheDelegateAndEndsEditing()
    {
        var editing = new Editing();

        // Submitting also saves the posted field, and then sends the member back to the profile.
        var profile = editing.Edit().Submit("btnSubmitAction", new() { [editing.Field("SingleLineText")] = "Professor" });

        Assert.EndsWith("/FacultyProfile.aspx", profile.Url.AbsolutePath);
        var response = editing.Response();
        // The owner holds position 1, as the recall test shows, so position 2 means the response
        // now waits at the delegate.
        Assert.Equal(2, response["WorkflowPosition"]);
        Assert.Equal("Review", response["WorkflowTask"]);
        Assert.Equal("Professor", editing.Value("SingleLineText"));
        // Single: the submit writes exactly one workflow action, from the member to their
        // delegate.
        var action = Db.Rows("SELECT Action, ActingUserId, TargetUserId FROM WorkflowActions WHERE ResponseId = @ResponseId", new { editing.ResponseId }).Single();
        Assert.Equal("Submit Response", action["Action"]);
        Assert.Equal(editing.Faculty.UserId, action["ActingUserId"]);
        Assert.Equal(editing.Faculty.DelegateId, action["TargetUserId"]);
        var row = profile.Document.DocumentNode.SelectSingleNode("//tr[@class='rgRow']");
        // The row names the reviewer the response now waits at; the edit link is gone and Recall
        // is offered.
        Assert.Contains("Division Chief", row.InnerText);
        Assert.DoesNotContain("EditResponse.aspx", row.InnerHtml);
        Assert.Contains("Recall", row.InnerText);

        var edit = editing.Edit();
        // While the response is with a reviewer, the editor shows the notice and no save button.
        Assert.Contains("Your evaluation cannot be edited futher because it has been submitted for review.", edit.Text);
        Assert.Null(edit.Find("btnSaveTop"));
    }

    [Fact]
    public void RecallFromTheProfileReturnsTheResponseForRevision()
    {
        var editing = new Editing();
        var profile = editing.Edit().Submit("btnSubmitAction");
        // The Recall link is a javascript: postback, and its href is decoded before it is matched.
        var href = System.Net.WebUtility.HtmlDecode(profile.Document.DocumentNode.SelectSingleNode("//tr[@class='rgRow']//a[text()='Recall']").GetAttributeValue("href", null));
        // Takes the event target, the first quoted argument of __doPostBack; e.g.
        // __doPostBack('gv$ctl04$lbRecall','') gives gv$ctl04$lbRecall.
        var recallTarget = System.Text.RegularExpressions.Regex.Match(href, @"__doPostBack\('([^']*)'").Groups[1].Value;

        // Posting back that target from the same profile page acts as the click on Recall.
        var recalled = profile.PostBack(recallTarget);

        var response = editing.Response();
        // Recall returns the response to position 1 with the Revise task, and the edit link and
        // the save button come back.
        Assert.Equal(1, response["WorkflowPosition"]);
        Assert.Equal("Revise", response["WorkflowTask"]);
        Assert.Contains("href=\"EditResponse.aspx?responseId=" + editing.ResponseId + "\"", recalled.Html);
        Assert.NotNull(editing.Edit().Find("btnSaveTop"));
    }

    [Fact]
    public void AnotherMembersResponseOrNoResponseCannotBeEdited()
    {
        var editing = new Editing();
        var other = new Browser();
        // A second, unrelated faculty member signed in on a separate browser.
        other.SignIn(Data.FacultyWithDelegate().Login);

        var notYours = other.Get("EditResponse.aspx?responseId=" + editing.ResponseId);
        // Without a responseId the page shows a message instead of a response.
        var none = other.Get("EditResponse.aspx");

        Assert.Contains("This is not your evaluation, so you cannot edit it.", notYours.Text);
        Assert.Null(notYours.Find("btnSaveTop"));
        Assert.Contains("No response id specified, so there is nothing to display.", none.Text);
    }

    [Fact]
    public void AdministratorRestoresAResponseAndItsMissingValues()
    {
        var faculty = Data.FacultyWithDelegate();
        var form = Data.Evaluation(faculty.DepartmentId);
        // The ids are set 1000 above the current maximum, so the restored rows cannot collide with
        // existing ones; the JSON carries them explicitly.
        int responseId = Convert.ToInt32(Db.Scalar("SELECT MAX(Id) FROM Responses")) + 1000;
        // ?? 0 lets the value ids start at 1000 when the scalar comes back null.
        int valueId = Convert.ToInt32(Db.Scalar("SELECT MAX(Id) FROM ResponseValues") ?? 0) + 1000;
        // Builds the serialized response that the restore page reads: its id, evaluation, owner, a
        // null CV name and the given values. The texts are inserted unescaped, so the values used
        // here contain no quotes.
        string Json(params string[] values) =>
            "{ \"Id\": " + responseId + ", \"EvaluationId\": " + form.EvaluationId + ", \"UserId\": " + faculty.UserId + ", \"CvFileName\": null, \"ResponseValues\": [" + string.Join(",", values) + "] }";
        // One serialized value, with its form object looked up from FormFields; only StringValue
        // is filled, and the other typed columns are null.
        string Value(int id, string field, string text) =>
            "{ \"Id\": " + id + ", \"ResponseId\": " + responseId + ", \"FormObjectId\": " + Db.Scalar("SELECT ObjectId FROM FormFields WHERE FieldId = @id", new { id = form.Field[field] }) +
            ", \"FieldId\": " + form.Field[field] + ", \"EvaluationId\": " + form.EvaluationId + ", \"IntValue\": null, \"StringValue\": \"" + text + "\", \"BoolValue\": null, \"DateTimeValue\": null }";
        var browser = new Browser();
        browser.SignIn("admin");

        // First restore: the response does not exist yet, so it is created with one value.
        browser.Get("Restore.aspx").Submit("btnRestore", null, new() { ["fuResponseJson"] = ("response.json", Encoding.UTF8.GetBytes(Json(Value(valueId, "SingleLineText", "Professor")))) });
        // Second restore of the same response: value valueId is sent again with a different text,
        // and valueId + 1 is new.
        browser.Get("Restore.aspx").Submit("btnRestore", null, new() { ["fuResponseJson"] = ("response.json", Encoding.UTF8.GetBytes(
            Json(Value(valueId, "SingleLineText", "Changed"), Value(valueId + 1, "DropDown", "Instructor")))) });

        var response = Db.Rows("SELECT * FROM Responses WHERE Id = @responseId", new { responseId }).Single();
        // The restored response is created as a completed primary response of the given user.
        Assert.Equal("Completed", response["Status"]);
        Assert.Equal("Primary", response["ResponseType"]);
        Assert.Equal(faculty.UserId, response["UserId"]);
        var values = Db.Rows("SELECT Id, StringValue, ChoiceId FROM ResponseValues WHERE ResponseId = @responseId ORDER BY Id", new { responseId });
        // Two rows: the existing value was not overwritten and still reads Professor, and the
        // missing value was added.
        Assert.Equal(2, values.Count);
        Assert.Equal("Professor", values[0]["StringValue"]);
        Assert.Equal(valueId + 1, values[1]["Id"]);
        // The restored drop-down value gets the ChoiceId of the choice named by its text, although
        // the JSON carried none.
        Assert.Equal(form.Choice["Instructor"], values[1]["ChoiceId"]);
    }

    [Fact]
    public void RestoreRefusesAFacultyMember()
    {
        var browser = new Browser();
        browser.SignIn(Data.FacultyWithDelegate().Login);

        var page = browser.Get("Restore.aspx");

        Assert.EndsWith("/Error.aspx", page.Url.AbsolutePath);
        // The redirect carries the error key in the query string.
        Assert.Equal("?errorKey=permissionError", page.Url.Query);
        Assert.Contains("You do not have permission to view this page.", page.Text);
        Assert.Null(page.Find("btnRestore"));
    }
}
