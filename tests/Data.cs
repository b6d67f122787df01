/*
 * Creates test data directly in the database. FacultyWithDelegate makes a department, a division
 * chief and a faculty member whose primary workflow runs from the member to the chief. Evaluation
 * makes an open evaluation with one form file and twelve form objects, with their fields and
 * choices. Each insert returns the new id that the next insert needs as its foreign key, so
 * objects come after the evaluation, fields after their object and choices after their field. The
 * ids come back in a Form, keyed by readable names, for tests to post to and query.
 */
namespace SelfEvaluation.Tests;

/// <summary>
/// Evaluations with one form object of each kind, faculty members with a workflow, and their responses, made through
/// the database as the NHibernate mappings read them (discriminators FormObjects.ObjectType and FormFields.FieldType
/// hold the entity's class name, e.g. CheckboxesObject and CheckboxField; properties are camel-case JSON).
/// </summary>
public static class Data
{
    /// <summary>
    /// A JSON fragment with no leading comma, so each use puts ", " before it and closes the object
    /// right after it.
    /// </summary>
    private const string Label = "\"labelFormatting\": { \"bold\": true }, \"leftMargin\": 0, \"bottomMargin\": 10, \"labelWidth\": 200";

    /// <summary>An evaluation and the ids of its fields, choices and form file, by name.</summary>
    public class Form
    {
        public int EvaluationId;
        public int Year;
        /// <summary>
        /// Keyed by the names used below, such as "SingleLineText", "Checkbox1" or "Table0" to
        /// "Table3".
        /// </summary>
        public Dictionary<string, int> Field = new();
        /// <summary>
        /// Keyed by choice text: "Instructor" and "Professor".
        /// </summary>
        public Dictionary<string, int> Choice = new();
        public int FormFileId;
        /// <summary>
        /// Sixteen random bytes from a Guid, so a downloaded file can be matched to this
        /// evaluation's file.
        /// </summary>
        public byte[] FormFileData;
    }

    /// <summary>A faculty member with a department and a two-step workflow: the member at 1, the delegate at 2.</summary>
    public record Faculty(int DepartmentId, int UserId, string Login, int DelegateId, string DelegateLogin);

    public static Faculty FacultyWithDelegate()
    {
        int departmentId = Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Department ") });
        string delegateLogin = Db.NewLogin("chief");
        int delegateId = Db.User(delegateLogin, "Division Chief", departmentId: departmentId);
        string login = Db.NewLogin("faculty");
        int userId = Db.User(login, "Faculty", departmentId: departmentId, primaryDelegateId: delegateId);
        WorkflowStep(userId, 1, userId);
        WorkflowStep(userId, 2, delegateId);
        return new Faculty(departmentId, userId, login, delegateId, delegateLogin);
    }

    /// <summary>
    /// Every step is of workflow type 'Primary'.
    /// </summary>
    public static void WorkflowStep(int workflowUserId, int position, int stepUserId) =>
        Db.Insert("INSERT INTO WorkflowSteps (WorkflowType, Position, WorkflowUserId, StepUserId) VALUES ('Primary', @position, @workflowUserId, @stepUserId)",
            new { position, workflowUserId, stepUserId });

    /// <summary>A primary response at the member's own step, as FacultyProfile lists it and EditResponse edits it.</summary>
    public static int Response(int evaluationId, int userId, string status = "Not Started", string workflowTask = "Submit", int? workflowPosition = 1) =>
        Db.Insert(@"INSERT INTO Responses (ResponseType, Status, WorkflowTask, WorkflowPosition, EvaluationId, UserId, CvStatus, ShownAutoSaveMessage)
                    VALUES ('Primary', @status, @workflowTask, @workflowPosition, @evaluationId, @userId, 'None', 0)",
            new { status, workflowTask, workflowPosition, evaluationId, userId });

    /// <summary>An open evaluation with one form object of each kind; the single-line text is required.</summary>
    public static Form Evaluation(int departmentId, int year = 2031)
    {
        var form = new Form { Year = year, FormFileData = Guid.NewGuid().ToByteArray() };
        form.EvaluationId = Db.Insert("INSERT INTO Evaluations (Year, ReviewType, Status, LastFormScopeUniqueId, DepartmentId) VALUES (@year, 'Annual', 'Open', 0, @departmentId)",
            new { year, departmentId });
        form.FormFileId = Db.Insert("INSERT INTO FormFiles (Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt) VALUES ('guide.txt', '.txt', 'text/plain', @size, @data, GETDATE(), GETDATE())",
            new { size = form.FormFileData.Length, data = form.FormFileData });
        // One counter serves every object, in call order.
        int position = 0;
        // Key and position both read the counter before the post-increment, so the first call
        // stores "PredefinedTextObject0" at 0 and the second stores "SingleLineTextObject1" at 1.
        int Object(string type, string properties) =>
            Db.Insert("INSERT INTO FormObjects (ObjectType, ObjectKey, Position, EvaluationId, PropertiesJson) VALUES (@type, @key, @position, @evaluationId, @properties)",
                new { type, key = type + position, position = position++, evaluationId = form.EvaluationId, properties });
        // Name repeats the key; field positions count within their own object, not across the
        // form.
        int Field(int objectId, string type, string key, int fieldPosition, string properties) =>
            Db.Insert("INSERT INTO FormFields (FieldType, [Key], Name, Position, ObjectId, Properties) VALUES (@type, @key, @key, @fieldPosition, @objectId, @properties)",
                new { type, key, fieldPosition, objectId, properties });

        // Predefined text has no field, so its object id is taken only to be overwritten.
        int id = Object("PredefinedTextObject", "{ \"bodyText\": \"Please answer every question.\", \"bottomMargin\": 10 }");
        id = Object("SingleLineTextObject", "{ \"labelText\": \"Your title\", \"required\": true, \"showWhenEmpty\": true, " + Label + " }");
        form.Field["SingleLineText"] = Field(id, "TextBoxField", "textbox", 0, "{ \"width\": 300 }");
        id = Object("EmailAddressObject", "{ \"labelText\": \"Your e-mail\", \"showWhenEmpty\": true, " + Label + " }");
        form.Field["EmailAddress"] = Field(id, "TextBoxField", "textbox", 0, "{ \"width\": 300 }");
        id = Object("ParagraphTextObject", "{ \"labelText\": \"Your teaching\", \"showWhenEmpty\": true, " + Label + " }");
        form.Field["ParagraphText"] = Field(id, "TextAreaField", "textarea", 0, "{ \"width\": 500, \"height\": 100 }");
        // Line breaks and separators have no fields, so their ids are not kept.
        Object("LineBreakObject", "{ \"bottomMargin\": 10 }");
        id = Object("DropDownObject", "{ \"labelText\": \"Your rank\", \"showWhenEmpty\": true, " + Label + " }");
        form.Field["DropDown"] = Field(id, "DropDownField", "dropdown", 0, "{ \"width\": 200 }");
        // Choices are added once the drop-down field exists, at positions 0 and 1.
        foreach (var (text, choicePosition) in new[] { ("Instructor", 0), ("Professor", 1) })
            form.Choice[text] = Db.Insert("INSERT INTO Choices (FieldId, Text, Position, Active) VALUES (@fieldId, @text, @choicePosition, 1)",
                new { fieldId = form.Field["DropDown"], text, choicePosition });
        Object("SeparatorObject", "{ \"bottomMargin\": 10 }");
        id = Object("CheckboxesObject", "{ \"labelText\": \"Your activities\", \"showWhenEmpty\": true, \"layoutColumns\": 2, " + Label + " }");
        // Both checkboxes belong to one object and are told apart by key and position.
        form.Field["Checkbox1"] = Field(id, "CheckboxField", "checkbox1", 0, "{ \"labelText\": \"Research\" }");
        form.Field["Checkbox2"] = Field(id, "CheckboxField", "checkbox2", 1, "{ \"labelText\": \"Clinical\" }");
        id = Object("CheckedParagraphObject", "{ \"labelText\": \"Your committees\", \"showWhenEmpty\": true, " + Label + " }");
        // The checked paragraph pairs a checkbox and a text area under one object, with the keys
        // "checkbox" and "textarea".
        form.Field["CheckedParagraphCheckbox"] = Field(id, "CheckboxField", "checkbox", 0, "{ \"labelText\": \"I served on committees\" }");
        form.Field["CheckedParagraphText"] = Field(id, "TextAreaField", "textarea", 1, "{ \"width\": 500, \"height\": 60 }");
        id = Object("TableObject", "{ \"labelText\": \"Your courses\", \"showWhenEmpty\": true, \"rows\": 2, \"columns\": [ { \"id\": 1, \"title\": \"Course\" }, { \"id\": 2, \"title\": \"Hours\" } ], " + Label + " }");
        // Two rows by two columns need four cells: keys cell0 to cell3 at positions 0 to 3.
        for (int i = 0; i < 4; i++)
            form.Field["Table" + i] = Field(id, "TextBoxField", "cell" + i, i, "{ \"width\": 100 }");
        // Unlike the other labelled objects, the upload object sets no showWhenEmpty.
        id = Object("FileUploadObject", "{ \"labelText\": \"Your attachment\", " + Label + " }");
        form.Field["FileUpload"] = Field(id, "FileUploadField", "file", 0, "{ \"width\": 300 }");
        // The form file's id is spliced into the JSON, so the download object points at the file
        // inserted above.
        Object("FileDownloadObject", "{ \"labelText\": \"Download the guide\", \"formFileId\": " + form.FormFileId + ", \"leftMargin\": 0, \"bottomMargin\": 10 }");
        return form;
    }
}
