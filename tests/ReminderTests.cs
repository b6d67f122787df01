/*
 * Drives the reminder template pages and the reminder sending page through a signed-in browser,
 * then checks the ReminderTemplates table and the mail sent. SaveTemplate loads a template form,
 * new or by id, and submits it. The sending fact reuses SaveTemplate to create its template and
 * later deactivate it. Sent messages are read back as .eml files from MAIL_DIR and picked out by
 * their To header, so the sending fact puts a random tag into every address.
 */
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>Admin/ReminderTemplates: list, add, edit, delete.</summary>
public class ReminderTemplateTests
{
    /// <summary>
    /// Returns the page reached after submitting: the list on success, or the form again when the
    /// save is refused. active is the Yes or No option of ddlActive.
    /// </summary>
    internal static Page SaveTemplate(Browser browser, string path, string type, string active, string subject, string body) =>
        browser.Get(path).Submit("btnSaveTemplate", new() { ["ddlType"] = type, ["ddlActive"] = active, ["tbSubject"] = subject, ["tbBody"] = body });

    [Fact]
    public void TemplateIsCreatedThenEdited()
    {
        var browser = new Browser();
        browser.SignIn("admin");
        var subject = "Reminder " + Guid.NewGuid().ToString("N");

        var list = SaveTemplate(browser, "Admin/ReminderTemplates/AddOrEdit.aspx", "Submitter", "No", subject, "<p>Please submit.</p>");
        // The cast throws when no template has this subject, so a refused save fails here.
        var id = (int)Db.Scalar("SELECT Id FROM ReminderTemplates WHERE Subject = @subject", new { subject });
        // Opening the form with ?id= edits that template instead of adding a new one.
        var edited = SaveTemplate(browser, $"Admin/ReminderTemplates/AddOrEdit.aspx?id={id}", "Reviewer", "No", subject + " (edited)", "<p>Please review.</p>");

        Assert.EndsWith("/Admin/ReminderTemplates/List.aspx", list.Url.AbsolutePath);
        Assert.Contains(subject, list.Text);
        Assert.Contains(subject + " (edited)", edited.Text);
        Assert.Equal("Reviewer", Db.Scalar("SELECT Type FROM ReminderTemplates WHERE Id = @id", new { id }));
    }

    [Fact]
    public void TemplateWithoutSubjectIsRefused()
    {
        var browser = new Browser();
        browser.SignIn("admin");

        var page = SaveTemplate(browser, "Admin/ReminderTemplates/AddOrEdit.aspx", "Submitter", "No", "", "<p>Body</p>");

        // A refused save stays on AddOrEdit and shows the message there.
        Assert.EndsWith("/Admin/ReminderTemplates/AddOrEdit.aspx", page.Url.AbsolutePath);
        Assert.Contains("You must specify a subject.", page.Text);
    }

    [Fact]
    public void SavingAnActiveTemplateDeactivatesTheOthersOfItsType()
    {
        var browser = new Browser();
        browser.SignIn("admin");
        var first = "First " + Guid.NewGuid().ToString("N");
        var second = "Second " + Guid.NewGuid().ToString("N");

        SaveTemplate(browser, "Admin/ReminderTemplates/AddOrEdit.aspx", "Reviewer", "Yes", first, "<p>1</p>");
        // Both templates are active and of type Reviewer; after the second save, only the second
        // is still active.
        SaveTemplate(browser, "Admin/ReminderTemplates/AddOrEdit.aspx", "Reviewer", "Yes", second, "<p>2</p>");

        Assert.Equal(false, Db.Scalar("SELECT Active FROM ReminderTemplates WHERE Subject = @first", new { first }));
        Assert.Equal(true, Db.Scalar("SELECT Active FROM ReminderTemplates WHERE Subject = @second", new { second }));
    }

    [Fact]
    public void ActiveTemplateIsNotDeletedButAnInactiveOneIs()
    {
        var browser = new Browser();
        browser.SignIn("admin");
        var active = Db.Insert("INSERT INTO ReminderTemplates (Type, Subject, Body, Active) VALUES ('Submitter', @s, 'b', 1)", new { s = Db.NewLogin("active") });
        var inactive = Db.Insert("INSERT INTO ReminderTemplates (Type, Subject, Body, Active) VALUES ('Submitter', @s, 'b', 0)", new { s = Db.NewLogin("inactive") });

        // Deleting posts the template id in hfTemplateId from the list page. The active template
        // is refused with a message and kept.
        var refused = browser.Get("Admin/ReminderTemplates/List.aspx").Submit("btnDeleteTemplate", new() { ["hfTemplateId"] = active.ToString() });
        // The inactive template is deleted, posted from the refused page's form.
        refused.Submit("btnDeleteTemplate", new() { ["hfTemplateId"] = inactive.ToString() });

        Assert.Contains("currently active", refused.Text);
        Assert.Equal(1, Db.Scalar("SELECT COUNT(*) FROM ReminderTemplates WHERE Id = @active", new { active }));
        Assert.Equal(0, Db.Scalar("SELECT COUNT(*) FROM ReminderTemplates WHERE Id = @inactive", new { inactive }));
    }
}

/// <summary>
/// Admin/Reminders: in Production the Partners administration plugin sends one e-mail per user who needs a reminder
/// (through EmailHelper to the SMTP stand-in, which writes each message into MAIL_DIR), with the active reminder
/// template of its type, else its own text.
/// </summary>
[Trait("Run", "Production")]
public class ReminderSendingTests
{
    /// <summary>
    /// Falls back to a relative "mail" directory when MAIL_DIR is not set.
    /// </summary>
    private static readonly string MailDir = Environment.GetEnvironmentVariable("MAIL_DIR") ?? "mail";

    /// <summary>
    /// Adds a Faculty member with the given e-mail, or none, and an In Progress primary response at
    /// the given workflow position. Position 1 means the member still has to submit; position 2
    /// means the response has moved on.
    /// </summary>
    private static int Faculty(int departmentId, int evaluationId, string email, int workflowPosition, out string login)
    {
        login = Db.NewLogin("fac");
        var id = Db.User(login, "Faculty", email: email, departmentId: departmentId);
        Db.Insert("INSERT INTO Responses (EvaluationId, UserId, ResponseType, Status, WorkflowPosition, WorkflowTask) VALUES (@evaluationId, @id, 'Primary', 'In Progress', @workflowPosition, 'Submit')",
            new { evaluationId, id, workflowPosition });
        return id;
    }

    /// <summary>
    /// Reads every .eml file and keeps those carrying the address in a To header. An empty list is
    /// returned when the directory does not exist.
    /// </summary>
    private static List<string> MessagesTo(string address) =>
        Directory.Exists(MailDir)
            ? Directory.GetFiles(MailDir, "*.eml").Select(File.ReadAllText).Where(m => m.Contains("To: " + address)).ToList()
            : new List<string>();

    [Fact]
    public void EachSubmitterWhoNeedsAReminderGetsOneAndAMissingAddressIsReported()
    {
        var departmentId = Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Dept") });
        var evaluationId = Db.Insert("INSERT INTO Evaluations (Year, ReviewType, Status, LastFormScopeUniqueId, DepartmentId) VALUES (2026, 'Full', 'Active', 0, @departmentId)", new { departmentId });
        var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        // needs has an address and position 1; noAddress has position 1 but no address; done is at
        // position 2, so it gets no reminder.
        Faculty(departmentId, evaluationId, $"needs{tag}@example.org", 1, out var needsLogin);
        Faculty(departmentId, evaluationId, null, 1, out var noAddressLogin);
        Faculty(departmentId, evaluationId, $"done{tag}@example.org", 2, out _);
        var browser = new Browser();
        browser.SignIn("admin", "admin");
        var subject = "Template " + tag;
        // An active Submitter template. Its {USER_DISPLAY_NAME} placeholder is filled with the
        // member's display name, which reads "login, Test" in the message.
        ReminderTemplateTests.SaveTemplate(browser, "Admin/ReminderTemplates/AddOrEdit.aspx", "Submitter", "Yes", subject, "<p>Dear {USER_DISPLAY_NAME}, please submit.</p>");
        var templateId = (int)Db.Scalar("SELECT Id FROM ReminderTemplates WHERE Subject = @subject", new { subject });
        // Sends submitter reminders for this one department.
        Page Send() => browser.Get("Admin/Reminders/Reminders.aspx")
            .Submit("btnSendReminders", new() { ["ddlDepartment"] = departmentId.ToString(), ["cbSubmitters"] = "on" });

        var result = Send();

        var needs = MessagesTo($"needs{tag}@example.org");
        Assert.Single(needs);
        Assert.Contains("Subject: " + subject, needs[0]);
        Assert.Contains("Dear " + needsLogin + ", Test, please submit.", needs[0]);
        Assert.Empty(MessagesTo($"done{tag}@example.org"));
        // The member without an address is listed as not sent, with the MissingAddress reason.
        Assert.Contains("These reminders could not be sent", result.Text);
        Assert.Contains(noAddressLogin, result.Text);
        Assert.Contains("MissingAddress", result.Text);

        // without an active template of its type the plugin's own text is sent
        ReminderTemplateTests.SaveTemplate(browser, $"Admin/ReminderTemplates/AddOrEdit.aspx?id={templateId}", "Submitter", "No", subject, "<p>unused</p>");
        Send();

        // The second send's message is the one to this address without the template's subject;
        // Single also demands that there is exactly one such message.
        var second = MessagesTo($"needs{tag}@example.org").Single(m => !m.Contains(subject));
        Assert.Contains("Reminder: your faculty self-evaluation", second);
        Assert.Contains(needsLogin, second);
    }
}
