/*
 * Inserts report fixtures straight into the database through Db and reads rendered report pages
 * back with HtmlAgilityPack. Each insert helper takes its parent's id and returns Db.Insert's
 * result, which callers pass on as the parent id of the next row. So a department comes before its
 * divisions, an evaluation before its responses, and a form object before its fields and values.
 */
namespace SelfEvaluation.Tests;

/// <summary>
/// Departments, users, evaluations and responses for the reports (OPPE, quantifiable questions, teaching hours),
/// made through the database as the report queries read them.
/// </summary>
public static class ReportData
{
    public static int Department() => Db.Insert("INSERT INTO Departments (Name, Active) VALUES (@name, 1)", new { name = Db.NewLogin("Dept") });

    /// <summary>
    /// A null name, the default, is replaced by a Db.NewLogin name with the "Div" prefix; a given
    /// name is stored as is.
    /// </summary>
    public static int Division(int departmentId, string name = null) =>
        Db.Insert("INSERT INTO Divisions (Name, Active, DepartmentId) VALUES (@name, 1, @departmentId)", new { name = name ?? Db.NewLogin("Div"), departmentId });

    public static int Subdivision(int divisionId) =>
        Db.Insert("INSERT INTO Subdivisions (Name, Active, DivisionId) VALUES (@name, 1, @divisionId)", new { name = Db.NewLogin("Sub"), divisionId });

    /// <summary>
    /// Every evaluation made here is an active annual review with LastFormScopeUniqueId 0; only the
    /// year and the department vary.
    /// </summary>
    public static int Evaluation(int departmentId, int year) =>
        Db.Insert("INSERT INTO Evaluations (Year, ReviewType, Status, LastFormScopeUniqueId, DepartmentId) VALUES (@year, 'Annual', 'Active', 0, @departmentId)",
            new { year, departmentId });

    /// <summary>
    /// The defaults give a completed primary response at workflow position 1 with the task
    /// 'Submit'; callers can override only the type and the status.
    /// </summary>
    public static int Response(int evaluationId, int userId, string responseType = "Primary", string status = "Completed") =>
        Db.Insert(@"INSERT INTO Responses (ResponseType, Status, WorkflowPosition, WorkflowTask, EvaluationId, UserId, CvStatus, ShownAutoSaveMessage)
                    VALUES (@responseType, @status, 1, 'Submit', @evaluationId, @userId, 'None', 0)",
            new { responseType, status, evaluationId, userId });

    public static int FormObject(int evaluationId, string type, string key, string properties) =>
        Db.Insert("INSERT INTO FormObjects (ObjectType, ObjectKey, Position, EvaluationId, PropertiesJson) VALUES (@type, @key, 0, @evaluationId, @properties)",
            new { type, key, evaluationId, properties });

    /// <summary>
    /// The key is also stored as the field's Name, and the column is bracketed because KEY is a
    /// reserved word in T-SQL.
    /// </summary>
    public static int FormField(int objectId, string type, int position, string properties, string key = "field") =>
        Db.Insert("INSERT INTO FormFields (FieldType, [Key], Name, Position, ObjectId, Properties) VALUES (@type, @key, @key, @position, @objectId, @properties)",
            new { type, key, position, objectId, properties });

    /// <summary>
    /// Db.Insert's result is dropped here. Pass the string value or the bool value; the other one
    /// stays NULL.
    /// </summary>
    public static void Value(int responseId, int objectId, int fieldId, string stringValue = null, bool? boolValue = null) =>
        Db.Insert("INSERT INTO ResponseValues (ResponseId, FormObjectId, FieldId, StringValue, BoolValue) VALUES (@responseId, @objectId, @fieldId, @stringValue, @boolValue)",
            new { responseId, objectId, fieldId, stringValue, boolValue });

    /// <summary>The value of a dropdown's option with the given text.</summary>
    public static string OptionValue(Page page, string selectId, string text) =>
        page.Find(selectId).Descendants("option").Single(o => HtmlAgilityPack.HtmlEntity.DeEntitize(o.InnerText) == text).GetAttributeValue("value", "");

    /// <summary>The text of each cell of each row of a table, by server control id.</summary>
    public static List<string[]> TableRows(Page page, string tableId) =>
        page.Find(tableId)?.Descendants("tr")
            .Select(tr => tr.Elements("td").Concat(tr.Elements("th"))
                .Select(td => HtmlAgilityPack.HtmlEntity.DeEntitize(td.InnerText).Trim()).ToArray()).ToList()
        ?? new List<string[]>();
}
