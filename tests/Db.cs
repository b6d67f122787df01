/*
 * Opens a new connection for each call and binds the public properties of an anonymous object as
 * parameters. Each call returns a scalar, a row count, a new id or rows as dictionaries. Nulls go
 * in as DBNull and come back as null, so tests can pass optional values and compare results with
 * Assert.Null. The other test classes build their users and unique logins through these helpers.
 */
using System.Data.SqlClient;

namespace SelfEvaluation.Tests;

/// <summary>Makes and reads test data in SelfEvalDb through the SQL Server replacement.</summary>
public static class Db
{
    /// <summary>
    /// SQL_CONNECTION replaces the default when it is set.
    /// </summary>
    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("SQL_CONNECTION")
        ?? "Data Source=127.0.0.1,14430;Initial Catalog=SelfEvalDb;User ID=sa;Password=x;Encrypt=false";

    private static SqlCommand Command(SqlConnection connection, string sql, object parameters)
    {
        var command = new SqlCommand(sql, connection);
        // A property named userId becomes @userId; when parameters is null, no parameters are
        // added.
        foreach (var property in parameters?.GetType().GetProperties() ?? Array.Empty<System.Reflection.PropertyInfo>())
            command.Parameters.AddWithValue("@" + property.Name, property.GetValue(parameters) ?? DBNull.Value);
        return command;
    }

    public static object Scalar(string sql, object parameters = null)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        var value = Command(connection, sql, parameters).ExecuteScalar();
        // ExecuteScalar's DBNull becomes null, matching the null it already gives for a query with
        // no rows.
        return value == DBNull.Value ? null : value;
    }

    public static int Execute(string sql, object parameters = null)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        return Command(connection, sql, parameters).ExecuteNonQuery();
    }

    /// <summary>Inserts a row and returns its new id.</summary>
    public static int Insert(string sql, object parameters = null) =>
        Convert.ToInt32(Scalar(sql + " SELECT SCOPE_IDENTITY()", parameters));

    public static List<Dictionary<string, object>> Rows(string sql, object parameters = null)
    {
        using var connection = new SqlConnection(ConnectionString);
        connection.Open();
        // The reader is disposed before the connection, because using declarations dispose in
        // reverse order.
        using var reader = Command(connection, sql, parameters).ExecuteReader();
        var rows = new List<Dictionary<string, object>>();
        while (reader.Read())
        {
            // Column names match regardless of case, so stored["STATUS"] finds the column however
            // the query spells it.
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // GetName gives the column name or its alias; when two columns share a name, the later
            // value is kept.
            for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>A login no other test uses.</summary>
    public static string NewLogin(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>Makes a user of the given type and returns its id.</summary>
    public static int User(string login, string userType, string firstName = "Test", string lastName = null, string email = null,
        int? departmentId = null, int? divisionId = null, int? subdivisionId = null, int? primaryDelegateId = null,
        bool canBeLinkedUser = false, string evaluationRequired = "Yes") =>
        Insert(@"INSERT INTO Users (Login, FirstName, LastName, Email, UserType, DepartmentId, PrimaryDivisionId, PrimarySubdivisionId,
                     PrimaryDelegateId, CanBeLinkedUser, EvaluationRequired, CanAssumeDelegateRole, AbbreviatedReview, ResearchOnly,
                     ExcludeFromWorkflow, ExcludeFromReminders)
                 VALUES (@login, @firstName, @lastName, @email, @userType, @departmentId, @divisionId, @subdivisionId,
                     @primaryDelegateId, @canBeLinkedUser, @evaluationRequired, 0, 0, 0, 0, 0)",
            new { login, firstName, lastName = lastName ?? login, email, userType, departmentId, divisionId, subdivisionId, primaryDelegateId, canBeLinkedUser, evaluationRequired });
}
