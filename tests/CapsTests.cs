/*
 * Writes applicants and their requests straight into the CAPS catalog and reads them back through
 * the two JSON services over HTTP. Insert runs one statement on its own connection with
 * SCOPE_IDENTITY appended and returns the new key, so each helper can feed the next row's foreign
 * key. Search parses the service body as a JSON array. Tests that need isolation append a random
 * tag to every name, so a search meets only their own rows.
 */
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>Services/SearchCAPS.aspx and Services/getCAPSApplicant.aspx against the stand-in CAPS database.</summary>
public class CapsTests
{
    /// <summary>
    /// The catalog is swapped only when the shared connection string contains "Initial
    /// Catalog=SelfEvalDb" exactly as written; any other spelling leaves it unchanged.
    /// </summary>
    private static readonly string Caps = Db.ConnectionString.Replace("Initial Catalog=SelfEvalDb", "Initial Catalog=CAPS");

    private static int Insert(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new SqlConnection(Caps);
        connection.Open();
        var command = new SqlCommand(sql + " SELECT SCOPE_IDENTITY()", connection);
        // A null value is sent as DBNull, as for FirstName_other when no other first name is
        // given.
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        var id = command.ExecuteScalar();
        // SCOPE_IDENTITY gives NULL when the statement inserted no identity value, and that case
        // is returned as 0.
        return id == DBNull.Value ? 0 : Convert.ToInt32(id);
    }

    /// <summary>
    /// Every applicant gets ELNORA 'E1', which the title test reads back, and an e-mail built from
    /// the first name.
    /// </summary>
    private static int Applicant(string first, string last, DateTime dob, string firstOther = null) =>
        Insert("INSERT INTO Applicants (FirstName, FirstName_other, MiddleName, LastName, DOB, ELNORA, EmailAddress) VALUES (@f, @fo, 'M', @l, @d, 'E1', @e)",
            ("@f", first), ("@fo", firstOther), ("@l", last), ("@d", dob), ("@e", first + "@example.org"));

    /// <summary>
    /// Terms go into the query string unescaped, which works only because the tests pass letters
    /// and hex tags.
    /// </summary>
    private static JArray Search(string first, string last) =>
        JArray.Parse(new Browser().Get($"Services/SearchCAPS.aspx?first={first}&last={last}").Html);

    [Fact]
    public void SearchFindsApplicantsByFirstNameLastNameOrBoth()
    {
        var tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        var ann = Applicant("Ann" + tag, "Lee" + tag, new DateTime(1980, 3, 7));
        // Bea's own first name does not match, so only FirstName_other "Ann<tag>ie" can bring her
        // into the first-name search.
        var anna = Applicant("Bea" + tag, "Lee" + tag, new DateTime(1975, 12, 1), firstOther: "Ann" + tag + "ie");
        Applicant("Cy" + tag, "Moe" + tag, new DateTime(1990, 1, 2));

        // Lowercase "ann" against the stored "Ann" expects the search to ignore case.
        var byFirst = Search("ann" + tag, "");
        var byLast = Search("", "Lee" + tag);
        var byBoth = Search("Ann" + tag, "Lee" + tag);

        Assert.Equal(new[] { ann.ToString(), anna.ToString() }.OrderBy(x => x), byFirst.Select(a => (string)a["ApplicantID"]).OrderBy(x => x));
        Assert.Equal(2, byLast.Count);
        Assert.Equal(new[] { ann.ToString(), anna.ToString() }.OrderBy(x => x), byBoth.Select(a => (string)a["ApplicantID"]).OrderBy(x => x));
        // Dates come back as MM/dd/yyyy, so 7 March 1980 gives "03/07/1980".
        Assert.Equal("03/07/1980", (string)byFirst.First(a => (string)a["ApplicantID"] == ann.ToString())["DOB"]);
    }

    [Fact]
    public void SearchWithNoTermListsEveryApplicant()
    {
        var id = Applicant("Eve", "Fox", new DateTime(1985, 5, 5));

        Assert.Contains(id.ToString(), Search("", "").Select(a => (string)a["ApplicantID"]));
    }

    [Fact]
    public void ApplicantComesWithTheTitlesOfItsApprovedAndCompletedRequest()
    {
        var tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        var id = Applicant("Dee" + tag, "Ray" + tag, new DateTime(1970, 10, 20));
        // The type 'Associate' is expected back in front of the title, giving HospitalTitle
        // "Associate Physician".
        var approved = Insert("INSERT INTO Requests (ApplicantID, RequestDate, RequestedGALROVIATitle, RequestGALROVIATitleType) VALUES (@a, @d, 'Physician', 'Associate')",
            ("@a", id), ("@d", new DateTime(2020, 1, 1)));
        Insert("INSERT INTO HmsProcessing (RequestID, HmsStatus, ApprovedTORRELIOTitle) VALUES (@r, 'Approved', 'Professor of Medicine')", ("@r", approved));
        Insert("INSERT INTO FinalProcessing (RequestID, FpStatus) VALUES (@r, 'COMPLETE')", ("@r", approved));
        // A later request whose HMS status is Pending; its title 'Dean' must not replace the
        // approved 'Professor of Medicine'.
        var pending = Insert("INSERT INTO Requests (ApplicantID, RequestDate, RequestedGALROVIATitle) VALUES (@a, @d, 'Chief')",
            ("@a", id), ("@d", new DateTime(2021, 1, 1)));
        Insert("INSERT INTO HmsProcessing (RequestID, HmsStatus, ApprovedTORRELIOTitle) VALUES (@r, 'Pending', 'Dean')", ("@r", pending));
        Insert("INSERT INTO FinalProcessing (RequestID, FpStatus) VALUES (@r, 'COMPLETE')", ("@r", pending));

        var applicant = JObject.Parse(new Browser().Get($"Services/getCAPSApplicant.aspx?applicantid={id}").Html);

        Assert.Equal("Dee" + tag, (string)applicant["FirstName"]);
        Assert.Equal("10/20/1970", (string)applicant["DOB"]);
        Assert.Equal("E1", (string)applicant["ELNORA"]);
        Assert.Equal("Associate Physician", (string)applicant["HospitalTitle"]);
        Assert.Equal("Professor of Medicine", (string)applicant["MedSchoolTitle"]);
    }
}
