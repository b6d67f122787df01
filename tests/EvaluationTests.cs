/*
 * Drives the admin pages with Browser as the builder script would. FormJson builds form object
 * JSON with negative ids drawn from one counter; the counter's last value is posted in
 * hfLastFormScopeUniqueId. Posted numbers the positions and encodes predefined text before the
 * JSON goes into hfFormObjectsJson. CreateEvaluation saves a new evaluation that way and looks up
 * its id, and Loaded reads back the JSON a builder page embeds, so a later post carries the saved
 * ids. Each test uses fresh departments, so the department, year and review type combination is
 * unique to that test.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>
/// Admin/Evaluations/List.aspx (copy, delete), the form builder Evaluations/Build.aspx with the JSON its script posts,
/// Forms/RenderSettings.aspx with every settings partial and Forms/RenderObject.aspx (build mode).
/// </summary>
public class EvaluationTests
{
    /// <summary>
    /// The current year, read once per test run.
    /// </summary>
    private static readonly int Year = DateTime.Now.Year;

    /// <summary>
    /// Twelve kinds, each stored as the kind plus "Object"; the first test expects this order back
    /// as positions.
    /// </summary>
    private static readonly string[] Kinds =
    {
        "SingleLineText", "EmailAddress", "ParagraphText", "Checkboxes", "CheckedParagraph", "DropDown",
        "FileUpload", "FileDownload", "Table", "PredefinedText", "LineBreak", "Separator"
    };

    /// <summary>
    /// A new department on each call, so its evaluations belong to one test only.
    /// </summary>
    private static int Department() => Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Dept") });

    /// <summary>Form objects as the builder script makes them: new objects and fields with negative ids.</summary>
    private class FormJson
    {
        /// <summary>
        /// Shared by objects, fields and choices; after each New it holds the largest id handed
        /// out, which is the value hfLastFormScopeUniqueId must carry.
        /// </summary>
        public int LastId;

        private int NextId() => ++LastId;

        /// <summary>
        /// Ids are the negated counter, and names are always "Field" plus the counter: on a fresh
        /// FormJson the first field gets id -1, name "Field1" and, with no key given, key "Field1".
        /// </summary>
        private JsonObject Field(string fieldType, JsonObject properties, string key = null, int position = 0)
        {
            var n = NextId();
            return new JsonObject { ["id"] = -n, ["fieldType"] = fieldType, ["key"] = key ?? "Field" + n, ["name"] = "Field" + n, ["position"] = position, ["properties"] = properties };
        }

        /// <summary>
        /// Label properties shared by the labelled kinds; bold is true, which the settings test
        /// checks, and required and showWhenEmpty are both false.
        /// </summary>
        private static JsonObject Labelled(string label) => new JsonObject
        {
            ["labelText"] = label, ["labelFormatting"] = new JsonObject { ["bold"] = true, ["italics"] = false, ["underline"] = false },
            ["required"] = false, ["showWhenEmpty"] = false, ["labelWidth"] = 150, ["leftMargin"] = 0, ["bottomMargin"] = 10
        };

        /// <summary>
        /// Choices draw from the same counter, so their negative ids never clash with those of
        /// fields or objects.
        /// </summary>
        private JsonObject Choice(string text, int position) => new JsonObject { ["id"] = -NextId(), ["text"] = text, ["position"] = position, ["active"] = true };

        /// <summary>A new form object of the kind, labelled (or with the body text) <paramref name="label"/>.</summary>
        public JsonObject New(string kind, string label)
        {
            JsonObject o;
            switch (kind)
            {
                case "SingleLineText":
                case "EmailAddress":
                    o = new JsonObject { ["field"] = Field("TextBoxField", new JsonObject { ["width"] = 237, ["placeHolder"] = "" }), ["properties"] = Labelled(label) };
                    break;
                case "ParagraphText":
                    o = new JsonObject { ["field"] = Field("TextAreaField", new JsonObject { ["width"] = 400, ["height"] = 100 }), ["properties"] = Labelled(label) };
                    break;
                // Two checkbox fields at positions 0 and 1, labelled "<label> choice 1" and
                // "<label> choice 2", which the editing test reads back.
                case "Checkboxes":
                    var checkboxes = Labelled(label);
                    checkboxes["layoutColumns"] = 1;
                    o = new JsonObject
                    {
                        ["fields"] = new JsonArray(Field("CheckboxField", new JsonObject { ["labelText"] = label + " choice 1" }),
                                                   Field("CheckboxField", new JsonObject { ["labelText"] = label + " choice 2" }, position: 1)),
                        ["detailsObject"] = null, ["properties"] = checkboxes
                    };
                    break;
                // The fixed keys "checkbox" and "textarea" are the same as in Data.Evaluation.
                case "CheckedParagraph":
                    o = new JsonObject
                    {
                        ["fields"] = new JsonArray(Field("CheckboxField", new JsonObject { ["labelText"] = label + " box" }, "checkbox"),
                                                   Field("TextAreaField", new JsonObject { ["width"] = 400, ["height"] = 100 }, "textarea", 1)),
                        ["properties"] = Labelled(label)
                    };
                    break;
                case "DropDown":
                    var dropDown = Field("DropDownField", new JsonObject { ["width"] = 200 });
                    // The choices sit on the field, not on the object, at positions 0 and 1.
                    dropDown["choices"] = new JsonArray(Choice(label + " choice 1", 0), Choice(label + " choice 2", 1));
                    o = new JsonObject { ["field"] = dropDown, ["detailsObject"] = null, ["properties"] = Labelled(label) };
                    break;
                case "FileUpload":
                    o = new JsonObject { ["field"] = Field("FileUploadField", new JsonObject { ["width"] = 300 }), ["properties"] = Labelled(label) };
                    break;
                case "FileDownload":
                    // formFileId stays null unless a test sets it.
                    o = new JsonObject { ["properties"] = new JsonObject { ["labelText"] = label, ["formFileId"] = null, ["leftMargin"] = 0, ["bottomMargin"] = 10 } };
                    break;
                // Two columns by two rows need four cells, at positions 0 to 3.
                case "Table":
                    var table = Labelled(label);
                    table["columns"] = new JsonArray(new JsonObject { ["id"] = 1, ["title"] = label + " column 1" }, new JsonObject { ["id"] = 2, ["title"] = label + " column 2" });
                    table["rows"] = 2;
                    var cells = new JsonArray();
                    for (int i = 0; i < 4; i++) cells.Add(Field("TextBoxField", new JsonObject { ["width"] = 100, ["placeHolder"] = "" }, position: i));
                    o = new JsonObject { ["fields"] = cells, ["properties"] = table };
                    break;
                case "PredefinedText":
                    // The body is HTML; it is encoded only when posted.
                    o = new JsonObject { ["properties"] = new JsonObject { ["bodyText"] = "<p>" + label + "</p>", ["bottomMargin"] = 10 } };
                    break;
                // Reached by LineBreak, by Separator and by any unknown kind.
                default:
                    o = new JsonObject { ["properties"] = new JsonObject { ["bottomMargin"] = 10 } };
                    break;
            }
            // The object's id is drawn after its fields' ids: a fresh SingleLineText gets field
            // -1, object -2 and key "Object2".
            var id = NextId();
            o["id"] = -id;
            o["objectType"] = kind + "Object";
            o["objectKey"] = "Object" + id;
            // Every new object starts at position 0, and Posted renumbers it.
            o["position"] = 0;
            return o;
        }

        /// <summary>The array posted in hfFormObjectsJson: positions in order, predefined text bodies HTML-encoded.</summary>
        public static string Posted(IEnumerable<JsonObject> objects)
        {
            var array = new JsonArray();
            int position = 0;
            foreach (var o in objects)
            {
                // The round trip through text makes a deep copy, so renumbering and encoding leave
                // the caller's objects unchanged for later posts.
                var copy = JsonNode.Parse(o.ToJsonString()).AsObject();
                // Positions follow the order of enumeration, 0, 1, 2 and so on, whatever each
                // object held before.
                copy["position"] = position++;
                if ((string)copy["objectType"] == "PredefinedTextObject")
                    copy["properties"]["bodyText"] = System.Net.WebUtility.HtmlEncode((string)copy["properties"]["bodyText"]);
                array.Add(copy);
            }
            return array.ToJsonString();
        }
    }

    private static string Label(string kind) => kind + " label";

    /// <summary>Saves a new evaluation through the builder and returns its id.</summary>
    private static int CreateEvaluation(Browser admin, int departmentId, int year, string reviewType, FormJson json, IEnumerable<JsonObject> objects)
    {
        // Posts a new builder page with the department, year, review type, Pending status and the
        // objects.
        var saved = admin.Get("Evaluations/Build.aspx").Submit("btnSaveForm", new()
        {
            ["ddlDepartment"] = departmentId.ToString(), ["ddlYear"] = year.ToString(), ["ddlReviewType"] = reviewType, ["ddlStatus"] = "Pending",
            ["hfFormObjectsJson"] = FormJson.Posted(objects), ["hfLastFormScopeUniqueId"] = json.LastId.ToString()
        });
        // A successful save redirects to the list; a refused one stays on Build.aspx.
        Assert.EndsWith("/Admin/Evaluations/List.aspx", saved.Url.AbsolutePath);
        // Looks up the new id by department, year and review type, a combination the builder
        // refuses to duplicate.
        return Convert.ToInt32(Db.Scalar("SELECT Id FROM Evaluations WHERE DepartmentId = @departmentId AND Year = @year AND ReviewType = @reviewType",
            new { departmentId, year, reviewType }));
    }

    /// <summary>The form objects as the builder page gives them to its script.</summary>
    private static List<JsonObject> Loaded(Page build) =>
        JsonNode.Parse(HtmlAgilityPack.HtmlEntity.DeEntitize(build.Find("hfFormObjectsJson").GetAttributeValue("value", "")))
            .AsArray().Select(n => n.AsObject()).ToList();

    private static Browser Admin()
    {
        var admin = new Browser();
        // Signs in as admin with the default password.
        admin.SignIn("admin");
        return admin;
    }

    [Fact]
    public void AdministratorBuildsTheFormAndTheFacultyMemberSeesItInOrder()
    {
        var departmentId = Department();
        var chairId = Db.User(Db.NewLogin("chair"), "Department Chair", departmentId: departmentId);
        var facultyLogin = Db.NewLogin("faculty");
        // The chair is the faculty member's primary delegate, and both are in the new department.
        var facultyId = Db.User(facultyLogin, "Faculty", departmentId: departmentId, primaryDelegateId: chairId);
        var admin = Admin();
        var json = new FormJson();
        // "Save and preview" of a new evaluation saves it and shows the builder with the saved objects.
        var preview = admin.Get("Evaluations/Build.aspx").Submit("btnPreviewForm", new()
        {
            ["ddlDepartment"] = departmentId.ToString(), ["ddlYear"] = Year.ToString(), ["ddlReviewType"] = "Full", ["ddlStatus"] = "Pending",
            ["hfFormObjectsJson"] = FormJson.Posted(Kinds.Select(k => json.New(k, Label(k)))), ["hfLastFormScopeUniqueId"] = json.LastId.ToString()
        });
        // The text "Open the preview" shows that the builder page came back after the save.
        Assert.Contains("Open the preview", preview.Text);
        // The department is new, so this single evaluation is the one just saved.
        var evaluationId = Convert.ToInt32(Db.Scalar("SELECT Id FROM Evaluations WHERE DepartmentId = @departmentId", new { departmentId }));

        // The stored positions follow the posted order of Kinds.
        Assert.Equal(Kinds.Select(k => k + "Object"),
            Db.Rows("SELECT ObjectType FROM FormObjects WHERE EvaluationId = @evaluationId ORDER BY Position", new { evaluationId }).Select(r => (string)r["ObjectType"]));

        // From that page: the 2x2 table grown to 3 rows (Save and preview), then by a column (Save).
        var lastId = int.Parse(preview.Find("hfLastFormScopeUniqueId").GetAttributeValue("value", ""));
        // Sets the table's rows, adds column titles with ids count+1, and appends cells with fresh
        // negative ids from lastId until there are rows times columns. From 2x2, (3,2) adds two
        // cells; (3,3) then adds a column and three more cells, making nine.
        void Grow(List<JsonObject> objects, int rows, int columns)
        {
            var table = objects.Single(o => (string)o["objectType"] == "TableObject");
            table["properties"]["rows"] = rows;
            var titles = table["properties"]["columns"].AsArray();
            while (titles.Count < columns) titles.Add(new JsonObject { ["id"] = titles.Count + 1, ["title"] = Label("Table") + " column " + (titles.Count + 1) });
            var cells = table["fields"].AsArray();
            while (cells.Count < rows * columns)
                cells.Add(new JsonObject { ["id"] = -(++lastId), ["fieldType"] = "TextBoxField", ["key"] = "Field" + lastId, ["name"] = "Field" + lastId, ["position"] = cells.Count, ["properties"] = new JsonObject { ["width"] = 100, ["placeHolder"] = "" } });
        }
        // Ordered by FieldId, so the cells saved first come first and Take(4) can compare them.
        List<int> CellIds() => Db.Rows("SELECT f.FieldId FROM FormFields f JOIN FormObjects o ON o.Id = f.ObjectId WHERE o.EvaluationId = @evaluationId AND o.ObjectType = 'TableObject' ORDER BY f.FieldId", new { evaluationId })
            .Select(r => Convert.ToInt32(r["FieldId"])).ToList();
        var savedCells = CellIds();
        // The reloaded objects carry their positive saved ids, so posting them updates the four
        // cells and inserts only the new ones.
        var objects = Loaded(preview);
        Grow(objects, 3, 2);
        // Only the JSON and the last id are set; department, year and the other fields are posted
        // from the page's current values.
        preview = preview.Submit("btnPreviewForm", new() { ["hfFormObjectsJson"] = FormJson.Posted(objects), ["hfLastFormScopeUniqueId"] = lastId.ToString() });
        Assert.Contains("Open the preview", preview.Text);
        Assert.Equal(6, CellIds().Count);
        // The original four cells keep their ids, so growing the table did not recreate them.
        Assert.Equal(savedCells, CellIds().Take(4));

        // Swap the single line text and the paragraph text, remove the e-mail address between them, activate.
        objects = Loaded(preview);
        (objects[0], objects[2]) = (objects[2], objects[0]);
        // The e-mail object is at index 1 both before and after indexes 0 and 2 are swapped.
        var removed = objects.Single(o => (string)o["objectType"] == "EmailAddressObject");
        objects.Remove(removed);
        // lastId continues from the first growth, so the three new cells get unused ids.
        Grow(objects, 3, 3);
        // The removed object is left out of hfFormObjectsJson and is also posted, as a one-element
        // array, in hfDeletedFormObjectsJson; this same save sets the status to Active.
        var saved = preview.Submit("btnSaveForm", new()
        {
            ["ddlStatus"] = "Active", ["hfFormObjectsJson"] = FormJson.Posted(objects), ["hfLastFormScopeUniqueId"] = lastId.ToString(),
            ["hfDeletedFormObjectsJson"] = new JsonArray(JsonNode.Parse(removed.ToJsonString())).ToJsonString()
        });
        Assert.EndsWith("/Admin/Evaluations/List.aspx", saved.Url.AbsolutePath);
        // Saving from the preview page updated the same evaluation instead of adding a new one.
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Evaluations WHERE DepartmentId = @departmentId", new { departmentId })));
        Assert.Equal(9, CellIds().Count);
        Assert.Equal(savedCells, CellIds().Take(4));
        // A fresh load of the builder also shows nine cells on the table.
        Assert.Equal(9, Loaded(admin.Get("Evaluations/Build.aspx?evaluationId=" + evaluationId)).Single(o => (string)o["objectType"] == "TableObject")["fields"].AsArray().Count);

        // Activating the evaluation is expected to have given the faculty member a response.
        var responseId = Db.Scalar("SELECT Id FROM Responses WHERE EvaluationId = @evaluationId AND UserId = @facultyId", new { evaluationId, facultyId });
        Assert.NotNull(responseId);
        var faculty = new Browser();
        faculty.SignIn(facultyLogin);
        var form = faculty.Get("EditResponse.aspx?responseId=" + responseId).Text;

        // Expected order: the paragraph and the single line swapped, the e-mail gone, and the rest
        // as in Kinds; the line break and the separator have no label to look for.
        var expected = new[] { "ParagraphText", "SingleLineText", "Checkboxes", "CheckedParagraph", "DropDown", "FileUpload", "FileDownload", "Table", "PredefinedText" }
            .Select(Label).ToList();
        // IndexOf finds the first occurrence of each label in the page text, or -1 when it is
        // missing; equality with the sorted list proves the labels appear in increasing order.
        var positions = expected.Select(label => form.IndexOf(label, StringComparison.Ordinal)).ToList();
        Assert.DoesNotContain(-1, positions);
        Assert.Equal(positions.OrderBy(p => p), positions);
        Assert.DoesNotContain(Label("EmailAddress"), form);
        // The title of the third column, added by the second growth, is shown.
        Assert.Contains(Label("Table") + " column 3", form);
    }

    [Fact]
    public void EverySettingsPartialShowsTheSettingsOfItsObject()
    {
        // A unique file name lets the selected option be matched to this file alone.
        var fileName = Db.NewLogin("picker") + ".pdf";
        var formFileId = Db.Insert("INSERT INTO FormFiles (Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt) VALUES (@fileName, '.pdf', 'application/pdf', 1, @data, GETDATE(), GETDATE())", new { fileName, data = new byte[] { 1 } });
        var admin = Admin();
        var json = new FormJson();

        // Each object's JSON is posted directly as the formObject field, with no page form or view
        // state.
        foreach (var kind in Kinds)
        {
            var o = json.New(kind, Label(kind));
            if (kind == "FileDownload") o["properties"]["formFileId"] = formFileId;
            var settings = admin.Post("Forms/RenderSettings.aspx", new Dictionary<string, string> { ["formObject"] = o.ToJsonString() });

            Assert.Equal(System.Net.HttpStatusCode.OK, settings.Status);
            // Find matches an element whose id or name ends with settings-control.
            var body = settings.Find("settings-control");
            Assert.NotNull(body);
            var bottomMargin = settings.Document.GetElementbyId("bottom-margin");
            // Every kind made by New carries bottomMargin 10, so this holds for all twelve.
            Assert.Equal("10", bottomMargin.GetAttributeValue("value", ""));
            // Line breaks and separators have no other settings to check.
            if (kind is "LineBreak" or "Separator") continue;

            // The panel HTML is decoded, so predefined text must show the literal "<p>label</p>"
            // and every other kind must show its label.
            Assert.Contains(kind == "PredefinedText" ? "<p>" + Label(kind) + "</p>" : Label(kind), System.Net.WebUtility.HtmlDecode(body.InnerHtml));
            if (kind is "SingleLineText" or "EmailAddress")
                Assert.Equal("237", settings.Document.GetElementbyId("field-width").GetAttributeValue("value", ""));
            if (kind is "Checkboxes" or "DropDown")
                Assert.Equal(2, settings.Document.GetElementbyId("choices").SelectNodes("div[@data-field-id]").Count);
            if (kind == "Table")
                Assert.Equal(2, settings.Document.GetElementbyId("columns").SelectNodes("div[@data-field-id]").Count);
            if (kind == "FileDownload")
                Assert.Equal(fileName, settings.Document.GetElementbyId("form-file").SelectSingleNode("option[@selected]").InnerText);
            if (kind is not ("FileDownload" or "PredefinedText"))
                Assert.True(settings.Document.GetElementbyId("field-label-bold").Attributes.Contains("checked"));
        }
    }

    [Fact]
    public void EveryFormObjectIsPreviewedInBuildMode()
    {
        var formFileId = Db.Insert("INSERT INTO FormFiles (Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt) VALUES ('preview.txt', '.txt', 'text/plain', 1, @data, GETDATE(), GETDATE())", new { data = new byte[] { 1 } });
        var admin = Admin();
        var json = new FormJson();

        foreach (var kind in Kinds)
        {
            var o = json.New(kind, Label(kind));
            if (kind == "FileDownload") o["properties"]["formFileId"] = formFileId;
            // Each object goes to RenderObject on its own, as in the settings test.
            var preview = admin.Post("Forms/RenderObject.aspx", new Dictionary<string, string> { ["formObject"] = o.ToJsonString() });

            Assert.Equal(System.Net.HttpStatusCode.OK, preview.Status);
            // The first div whose class contains form-object.
            var box = preview.Document.DocumentNode.SelectSingleNode("//div[contains(@class, 'form-object')]");
            Assert.NotNull(box);
            if (kind is not ("LineBreak" or "Separator")) Assert.Contains(Label(kind), preview.Text);
            // Every input, select and text area is expected to be disabled in build mode;
            // Assert.All also passes when there are none, as for a separator.
            Assert.All(preview.Document.DocumentNode.Descendants().Where(n => n.Name is "input" or "select" or "textarea"), n => Assert.True(n.Attributes.Contains("disabled")));
            if (kind == "FileDownload")
                Assert.EndsWith("FormFileDownload.ashx?id=" + formFileId, box.SelectSingleNode(".//a").GetAttributeValue("href", ""));
        }
    }

    [Fact]
    public void EditingSavedObjectsKeepsTheirFieldsAndChoicesInStep()
    {
        var admin = Admin();
        var json = new FormJson();
        var kinds = new[] { "Checkboxes", "DropDown", "Table", "FileDownload" };
        // The evaluation is saved first, so the builder gives back positive ids for the edits
        // below.
        var evaluationId = CreateEvaluation(admin, Department(), Year, "Full", json, kinds.Select(k => json.New(k, Label(k))));
        // A second file, made after the save, for the download object to switch to.
        var formFileId = Db.Insert("INSERT INTO FormFiles (Filename, Extension, Type, Size, Data, CreatedAt, UpdatedAt) VALUES ('f.txt', '.txt', 'text/plain', 1, @data, GETDATE(), GETDATE())", new { data = new byte[] { 1 } });

        var build = admin.Get("Evaluations/Build.aspx?evaluationId=" + evaluationId);
        var objects = Loaded(build);
        // The page's last id lets new fields and choices take unused negative ids.
        var lastId = int.Parse(build.Find("hfLastFormScopeUniqueId").GetAttributeValue("value", ""));
        JsonObject Of(string kind) => objects.Single(o => (string)o["objectType"] == kind + "Object");
        // The script's settings forms: first checkbox and first choice taken away, one of each added, the table cut to one row.
        var checkboxes = Of("Checkboxes")["fields"].AsArray();
        // The first checkbox is only dropped from the JSON, not posted as deleted, yet the label
        // check below expects it gone.
        checkboxes.RemoveAt(0);
        checkboxes.Add(new JsonObject { ["id"] = -(++lastId), ["fieldType"] = "CheckboxField", ["key"] = "Field" + lastId, ["name"] = "Field" + lastId, ["position"] = 1, ["properties"] = new JsonObject { ["labelText"] = "Added checkbox" } });
        var choices = Of("DropDown")["field"]["choices"].AsArray();
        // The first choice is deactivated rather than removed, so it stays stored with Active
        // false.
        choices[0]["active"] = false;
        choices.Add(new JsonObject { ["id"] = -(++lastId), ["text"] = "Added choice", ["position"] = 2, ["active"] = true });
        var table = Of("Table");
        table["properties"]["rows"] = 1;
        var cells = table["fields"].AsArray();
        // Copies of the third and fourth cells are taken before removal so they can be posted as
        // deleted.
        var cutCells = new JsonArray(JsonNode.Parse(cells[2].ToJsonString()), JsonNode.Parse(cells[3].ToJsonString()));
        // Index 3 is removed before index 2, so index 2 still names the third cell.
        cells.RemoveAt(3);
        cells.RemoveAt(2);
        Of("FileDownload")["properties"]["formFileId"] = formFileId;

        // The removed cells go in hfDeletedFormFieldsJson, unlike the removed checkbox.
        build.Submit("btnSaveForm", new()
        {
            ["hfFormObjectsJson"] = FormJson.Posted(objects), ["hfDeletedFormFieldsJson"] = cutCells.ToJsonString(), ["hfLastFormScopeUniqueId"] = lastId.ToString()
        });

        // Each of the four types occurs once in this evaluation, so Scalar gives its single id.
        int ObjectId(string kind) => Convert.ToInt32(Db.Scalar("SELECT Id FROM FormObjects WHERE EvaluationId = @evaluationId AND ObjectType = @type", new { evaluationId, type = kind + "Object" }));
        var checkboxLabels = Db.Rows("SELECT Properties FROM FormFields WHERE ObjectId = @id ORDER BY Position", new { id = ObjectId("Checkboxes") })
            .Select(r => (string)JsonNode.Parse((string)r["Properties"])["labelText"]).ToList();
        Assert.Equal(new[] { Label("Checkboxes") + " choice 2", "Added checkbox" }, checkboxLabels);
        // Active is a bool whose ToString gives the "True" or "False" in the expected strings.
        var savedChoices = Db.Rows("SELECT c.Text, c.Active FROM Choices c JOIN FormFields f ON f.FieldId = c.FieldId WHERE f.ObjectId = @id ORDER BY c.Position, c.ChoiceId", new { id = ObjectId("DropDown") })
            .Select(r => (string)r["Text"] + ":" + r["Active"]).ToList();
        Assert.Equal(new[] { Label("DropDown") + " choice 1:False", Label("DropDown") + " choice 2:True", "Added choice:True" }, savedChoices);
        // One row by two columns leaves two cells.
        Assert.Equal(2, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM FormFields WHERE ObjectId = @id", new { id = ObjectId("Table") })));
        var download = JsonNode.Parse((string)Db.Scalar("SELECT PropertiesJson FROM FormObjects WHERE Id = @id", new { id = ObjectId("FileDownload") }));
        Assert.Equal(formFileId, (int)download["formFileId"]);
    }

    [Fact]
    public void AnEvaluationWithoutAReviewTypeOrAlreadyThereIsRefused()
    {
        var admin = Admin();
        var departmentId = Department();
        var json = new FormJson();

        var refused = admin.Get("Evaluations/Build.aspx").Submit("btnSaveForm", new()
        {
            ["ddlDepartment"] = departmentId.ToString(), ["ddlYear"] = Year.ToString(), ["ddlReviewType"] = "",
            ["hfFormObjectsJson"] = FormJson.Posted(new[] { json.New("SingleLineText", "Question") }), ["hfLastFormScopeUniqueId"] = json.LastId.ToString()
        });
        // A refused save stays on the builder with its message and stores no evaluation.
        Assert.EndsWith("/Evaluations/Build.aspx", refused.Url.AbsolutePath);
        Assert.Contains("You must select a review type for this evaluation.", refused.Text);
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Evaluations WHERE DepartmentId = @departmentId", new { departmentId })));

        CreateEvaluation(admin, departmentId, Year, "Full", json, new[] { json.New("SingleLineText", "Question") });
        // Only the key fields are set; the JSON fields keep the new page's own values.
        var duplicate = admin.Get("Evaluations/Build.aspx").Submit("btnSaveForm", new()
        {
            ["ddlDepartment"] = departmentId.ToString(), ["ddlYear"] = Year.ToString(), ["ddlReviewType"] = "Full"
        });
        Assert.Contains("An evaluation already exists for the specified department, year, and review type.", duplicate.Text);
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Evaluations WHERE DepartmentId = @departmentId", new { departmentId })));
    }

    [Fact]
    public void EvaluationsAreCopiedAndOnlyPendingOnesDeletedFromTheList()
    {
        var admin = Admin();
        var departmentId = Department();
        var json = new FormJson();
        var evaluationId = CreateEvaluation(admin, departmentId, Year, "Full", json, new[] { "DropDown", "Table", "FileDownload" }.Select(k => json.New(k, Label(k))));

        var list = admin.Get("Admin/Evaluations/List.aspx");
        Assert.NotNull(list.Document.DocumentNode.SelectSingleNode($"//tr[@data-id='{evaluationId}']"));
        // The copy's hidden fields: the same department, the year before and the same review type.
        var copy = new Dictionary<string, string> { ["hfEvaluationId"] = evaluationId.ToString(), ["hfDepartmentId"] = departmentId.ToString(), ["hfYear"] = (Year - 1).ToString(), ["hfReviewType"] = "Full" };
        list = list.Submit("btnCopyEvaluation", copy);

        var copyId = Convert.ToInt32(Db.Scalar("SELECT Id FROM Evaluations WHERE DepartmentId = @departmentId AND Year = @year", new { departmentId, year = Year - 1 }));
        Assert.Equal("Pending", Db.Scalar("SELECT Status FROM Evaluations WHERE Id = @copyId", new { copyId }));
        Assert.Equal(new[] { "DropDownObject", "TableObject", "FileDownloadObject" },
            Db.Rows("SELECT ObjectType FROM FormObjects WHERE EvaluationId = @copyId ORDER BY Position", new { copyId }).Select(r => (string)r["ObjectType"]));
        // The source keeps its three objects.
        Assert.Equal(3, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM FormObjects WHERE EvaluationId = @evaluationId", new { evaluationId })));
        Assert.NotNull(list.Document.DocumentNode.SelectSingleNode($"//tr[@data-id='{copyId}']"));

        // Posting the same copy again collides with the copy already made for that year.
        list = list.Submit("btnCopyEvaluation", copy);
        Assert.Contains("There is already an evaluation template for the selected year, department, and review type.", list.Text);

        // The source is made Active directly in the database, so its deletion is refused.
        Db.Execute("UPDATE Evaluations SET Status = 'Active' WHERE Id = @evaluationId", new { evaluationId });
        list = list.Submit("btnDeleteEvaluation", new() { ["hfEvaluationId"] = evaluationId.ToString() });
        Assert.Contains("An evaluation can only be deleted when it has a status of pending.", list.Text);
        // The copy is still Pending, so it is deleted along with its form objects.
        list = list.Submit("btnDeleteEvaluation", new() { ["hfEvaluationId"] = copyId.ToString() });

        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Evaluations WHERE DepartmentId = @departmentId", new { departmentId })));
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM FormObjects WHERE EvaluationId = @copyId", new { copyId })));
        Assert.Null(list.Document.DocumentNode.SelectSingleNode($"//tr[@data-id='{copyId}']"));
    }

    [Fact]
    public void AFacultyAdministratorManagesOnlyTheEvaluationsOfTheirDepartments()
    {
        var admin = Admin();
        var json = new FormJson();
        int ownDepartmentId = Department(), otherDepartmentId = Department();
        var ownId = CreateEvaluation(admin, ownDepartmentId, Year, "Full", json, new[] { json.New("SingleLineText", "Question") });
        var otherId = CreateEvaluation(admin, otherDepartmentId, Year, "Full", json, new[] { json.New("SingleLineText", "Question") });
        var login = Db.NewLogin("facadmin");
        var userId = Db.User(login, "Faculty Administrator", departmentId: ownDepartmentId);
        // The assignment ties this Faculty Administrator to their own department only.
        Db.Execute("INSERT INTO AdministratorAssignments (UserId, DepartmentId) VALUES (@userId, @ownDepartmentId)", new { userId, ownDepartmentId });
        var facultyAdministrator = new Browser();
        facultyAdministrator.SignIn(login);

        var list = facultyAdministrator.Get("Admin/Evaluations/List.aspx");
        Assert.NotNull(list.Document.DocumentNode.SelectSingleNode($"//tr[@data-id='{ownId}']"));
        Assert.Null(list.Document.DocumentNode.SelectSingleNode($"//tr[@data-id='{otherId}']"));

        // Copying their own evaluation into a department they are not assigned to is refused.
        list = list.Submit("btnCopyEvaluation", new()
        {
            ["hfEvaluationId"] = ownId.ToString(), ["hfDepartmentId"] = otherDepartmentId.ToString(), ["hfYear"] = (Year - 1).ToString(), ["hfReviewType"] = "Full"
        });
        Assert.Contains("You do not have permission to copy this evaluation template to the selected department.", list.Text);
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Evaluations WHERE DepartmentId = @otherDepartmentId", new { otherDepartmentId })));

        var faculty = new Browser();
        var facultyLogin = Db.NewLogin("faculty");
        Db.User(facultyLogin, "Faculty", departmentId: ownDepartmentId);
        faculty.SignIn(facultyLogin);
        // A plain Faculty user is redirected from the list to Error.aspx.
        Assert.EndsWith("/Error.aspx", faculty.Get("Admin/Evaluations/List.aspx").Url.AbsolutePath);
    }
}
