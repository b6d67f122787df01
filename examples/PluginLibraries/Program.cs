/*
 * Seeds a small set of rows straight through ADO.NET, then reads them back through NHibernate, the
 * repositories and the plugin classes, printing each result. The first argument is written into
 * the program's configuration before the session factory is first used, and the same string opens
 * the static SqlConnection that Insert and NewUser share. Rows go in dependency order (department,
 * division, subdivision, users, workflow steps, evaluation, responses), so each insert can take
 * the identities returned by earlier ones. Every query result goes through Show, which prints its
 * name, count and one short description per item.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using NHibernate;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using Elrerex = SelfEvaluation.Plugins.Elrerex;
using Priraria = SelfEvaluation.Plugins.Priraria.Queries;

/// <summary>
/// Example for the Elrerex and Priraria plugin libraries, which are no full plugin set: it does a plugin host's part
/// and no more. Against the SQL Server replacement (its connection string as the only argument), with the schema
/// loaded, it makes a department with a small review chain, then calls Elrerex's NavigationPlugin and
/// AssessmentsPlugin and every public query class of both libraries through the web application's own QueryRunner,
/// EntityRepository and NHibernate session, and prints what each returns.
/// </summary>
public static class Program
{
    /// <summary>
    /// Shared by Insert and NewUser, so it must be open before the first Insert; Main opens it and
    /// never closes it.
    /// </summary>
    private static SqlConnection connection;

    public static void Main(string[] args)
    {
        // Stores args[0] as the SelfEvalDb connection string in the executable's configuration
        // file; with no argument this line throws IndexOutOfRangeException.
        var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        configuration.ConnectionStrings.ConnectionStrings["SelfEvalDb"].ConnectionString = args[0];
        configuration.Save();
        // Without the refresh, ConfigurationManager keeps serving its cached connectionStrings
        // section, which still holds the old value.
        ConfigurationManager.RefreshSection("connectionStrings");

        // The session factory keeps its configuration in the current folder when there is no web application.
        ISession session = SessionFactory.Instance.OpenSession();

        // Separate from the NHibernate session; each command here runs without a transaction, so
        // its rows are committed at once and the session's later reads see them.
        connection = new SqlConnection(args[0]);
        connection.Open();
        // Six hex characters of a fresh GUID keep logins and names distinct between runs against
        // the same database, e.g. "facadmin3f9a1c".
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        int department = Insert("INSERT INTO Departments (Name, Active) VALUES (@p0, 1)", "Example Department " + tag);
        int division = Insert("INSERT INTO Divisions (Name, Active, DepartmentId) VALUES (@p0, 1, @p1)", "Example Division " + tag, department);
        int subdivision = Insert("INSERT INTO Subdivisions (Name, Active, DivisionId) VALUES (@p0, 1, @p1)", "Example Subdivision " + tag, division);
        // The last argument is the primary delegate, which builds the chain faculty and late →
        // subdivision chief → division chief → chair → faculty administrator; the administrator
        // has none.
        int facultyAdministrator = NewUser("facadmin" + tag, "Faculty Administrator", department, null, null, null);
        int chair = NewUser("chair" + tag, "Department Chair", department, division, null, facultyAdministrator);
        int chief = NewUser("chief" + tag, "Division Chief", department, division, null, chair);
        int subdivisionChief = NewUser("subchief" + tag, "Subdivision Chief", department, division, subdivision, chief);
        int faculty = NewUser("faculty" + tag, "Faculty", department, division, subdivision, subdivisionChief);
        int late = NewUser("late" + tag, "Faculty", department, division, subdivision, subdivisionChief);
        // Insert also serves for this UPDATE: the appended SELECT SCOPE_IDENTITY() then finds no
        // new identity, Insert returns 0, and the result is dropped.
        Insert("UPDATE Users SET SecondaryDivisionId = @p0, CanBeLinkedUser = 1 WHERE Id IN (@p1, @p2, @p3, @p4)", division, facultyAdministrator, chair, chief, subdivisionChief);
        Insert("INSERT INTO AdministratorAssignments (UserId, DepartmentId) VALUES (@p0, @p1)", facultyAdministrator, department);
        // Each of the two faculty users gets four Primary steps numbered from 1; for faculty that
        // is 1 faculty, 2 subdivision chief, 3 division chief, 4 chair.
        foreach (int user in new[] { faculty, late })
        {
            // Restarts at 1 for each user, because position++ in the loop below numbers only that
            // user's steps.
            int position = 1;
            foreach (int step in new[] { user, subdivisionChief, chief, chair })
                Insert("INSERT INTO WorkflowSteps (WorkflowType, Position, WorkflowUserId, StepUserId) VALUES ('Primary', @p0, @p1, @p2)", position++, user, step);
        }
        // The year 2026 matches the year passed to the queue and progress queries below, so those
        // queries can find this evaluation.
        int evaluation = Insert("INSERT INTO Evaluations (Year, ReviewType, Status, LastFormScopeUniqueId, DepartmentId) VALUES (2026, 'Full', 'Active', 0, @p0)", department);
        // Position 2 with task Review puts the submitted response at the subdivision chief's step
        // of the workflow built above.
        int submitted = Insert("INSERT INTO Responses (EvaluationId, UserId, ResponseType, Status, WorkflowPosition, WorkflowTask) VALUES (@p0, @p1, 'Primary', 'Submitted', 2, 'Review')", evaluation, faculty);
        // Position 1 with task Submit leaves this response at the user's own step, so it is the
        // one that has not been submitted.
        Insert("INSERT INTO Responses (EvaluationId, UserId, ResponseType, Status, WorkflowPosition, WorkflowTask) VALUES (@p0, @p1, 'Primary', 'In Progress', 1, 'Submit')", evaluation, late);
        Console.WriteLine("made department {0} ({1}): faculty {2} submitted response {3} to subdivision chief {4}; faculty {5} has not submitted",
            department, tag, faculty, submitted, subdivisionChief, late);

        var users = new UserRepository(session);
        // chiefUser is the subdivision chief, not the division chief; it is the user passed to the
        // subdivision-chief queue query and to both assessment calls.
        User chairUser = users.GetById(chair), chiefUser = users.GetById(subdivisionChief), facultyUser = users.GetById(faculty), administrator = users.GetById(facultyAdministrator);
        Response response = new ResponseRepository(session).GetById(submitted);

        var navigation = new Elrerex.NavigationPlugin();
        // The first user is looked up by the login "admin", so it must already exist in the loaded
        // data; the other two come from the rows made above.
        foreach (User user in new[] { users.GetByLogin("admin"), chairUser, facultyUser })
            Console.WriteLine("Elrerex NavigationPlugin.GetStartPage({0}) = {1}", user.UserType, navigation.GetStartPage(user));

        // One repository serves both DelegatesForDepartmentQuery calls, so their outputs can be
        // compared line by line.
        var entities = new EntityRepository<User>();
        Show("Elrerex DelegatesForDepartmentQuery", entities.GetList(new Elrerex.Queries.DelegatesForDepartmentQuery(department)), Login);
        Show("Elrerex PossibleSuperiorsForDepartmentQuery", users.GetList(new Elrerex.Queries.PossibleSuperiorsForDepartmentQuery(department)), Login);
        Show("Elrerex PossibleSuperiorsForDivisionQuery", users.GetList(new Elrerex.Queries.PossibleSuperiorsForDivisionQuery(department, division)), Login);
        Show("Elrerex SubmitterUsersWhoNeedReminderQuery", users.GetList(new Elrerex.Queries.SubmitterUsersWhoNeedReminderQuery(department, null, null)), Login);
        Show("Elrerex ReviewerUsersWhoNeedReminderQuery", users.GetList(new Elrerex.Queries.ReviewerUsersWhoNeedReminderQuery(department, null, null)), Login);
        Show("Elrerex DelegateQueueItemsForFacultyAdminQuery", QueryRunner.GetList(new Elrerex.Queries.DelegateQueueItemsForFacultyAdminQuery(administrator, QueueShowFilter.All, 2026, "")), x => x.UserDisplayName);
        Show("Elrerex FacultyQueueItemsEntityQuery", new EntityRepository<FacultyQueueItem>().GetList(new Elrerex.Queries.FacultyQueueItemsEntityQuery(facultyUser)), x => x.EvaluationYear + " " + x.Status);
        Show("Elrerex YearsForDelegateQueueYearsFilterQuery", new EntityRepository<LookupListItem<int>>().GetList(new Elrerex.Queries.YearsForDelegateQueueYearsFilterQuery()), x => x.Text);
        Show("Elrerex QuantifiableQuestionsReportItemsQuery", new EntityRepository<QuantifiableQuestionsReportItem>().GetList(new Elrerex.Queries.QuantifiableQuestionsReportItemsQuery(department, null, null, false, new List<int> { 0 })), x => x.FormObjectId.ToString());

        Show("Priraria DelegatesForDepartmentQuery", entities.GetList(new Priraria.DelegatesForDepartmentQuery(department)), Login);
        Show("Priraria PossibleSuperiorsForSubdivisionQuery", users.GetList(new Priraria.PossibleSuperiorsForSubdivisionQuery(department, division, subdivision)), Login);
        Show("Priraria PossibleSuperiorsForUserQuery", users.GetList(new Priraria.PossibleSuperiorsForUserQuery(department, division, subdivision, faculty)), Login);
        Show("Priraria SubmitterUsersWhoNeedReminderQuery", users.GetList(new Priraria.SubmitterUsersWhoNeedReminderQuery(department, null, null)), Login);
        Show("Priraria ReviewerUsersWhoNeedReminderQuery", users.GetList(new Priraria.ReviewerUsersWhoNeedReminderQuery(department, null, null)), Login);
        Show("Priraria DelegateQueueItemsForDepartmentChairQuery", QueryRunner.GetList(new Priraria.DelegateQueueItemsForDepartmentChairQuery(chairUser, QueueShowFilter.All, 2026, "")), x => x.UserDisplayName);
        Show("Priraria DelegateQueueItemsForSubdivisionChiefQuery", QueryRunner.GetList(new Priraria.DelegateQueueItemsForSubdivisionChiefQuery(chiefUser, QueueShowFilter.All, 2026, "")), x => x.UserDisplayName);
        Show("Priraria DelegateQueueItemsForFacultyAdminQuery", QueryRunner.GetList(new Priraria.DelegateQueueItemsForFacultyAdminQuery(administrator, QueueShowFilter.All, 2026, "")), x => x.UserDisplayName);
        Show("Priraria YearsForDelegateQueueYearsFilterQuery", new EntityRepository<LookupListItem<int>>().GetList(new Priraria.YearsForDelegateQueueYearsFilterQuery()), x => x.Text);
        Show("Priraria WorkflowProgressReportItemsQuery", new EntityRepository<WorkflowProgressReportItem>().GetList(new Priraria.WorkflowProgressReportItemsQuery(department, null, null, "All", false, 2026)), x => x.UserDisplayName + " at " + x.Position);
        Show("Priraria UserCountReportItemsQuery", new EntityRepository<UserCountReportItem>().GetList(new SelfEvaluation.Domain.Queries.UserCountReportItemsQuery(department, null, null, false, "All")), x => x.UserDisplayName);

        // The assessments plugin's repositories take the request's NHibernate session from the HttpContext, as
        // Global.asax sets it: the plainest HttpContext holding it. (Last: with an HttpContext, Mono reads
        // configuration as a web application does, which an example has none of.)
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
        HttpContext.Current.Items["NHibernateSession"] = session;
        var assessments = new Elrerex.AssessmentsPlugin();
        Assessment assessment = assessments.GetAssessmentOfResponseFromUser(response, chiefUser);
        Console.WriteLine("Elrerex AssessmentsPlugin.GetAssessmentOfResponseFromUser: new = {0}, question 3 = {1}", assessment.Id == 0, assessment.Question03.QuestionText);
        Console.WriteLine("Elrerex AssessmentsPlugin.GetAssessmentsVisibleByUser: {0} assessments", assessments.GetAssessmentsVisibleByUser(response, chiefUser).Count);
    }

    /// <summary>
    /// A method group that Show can take as its describe argument for lists of users.
    /// </summary>
    private static string Login(User user) => user.Login;

    /// <summary>
    /// Prints "name: count [a, b, ...]" on one line; an empty list prints "name: 0 []".
    /// </summary>
    private static void Show<T>(string name, List<T> items, Func<T, string> describe)
    {
        Console.WriteLine("{0}: {1} [{2}]", name, items.Count, string.Join(", ", items.Select(describe)));
    }

    private static int NewUser(string login, string userType, int department, int? division, int? subdivision, int? primaryDelegate) =>
        Insert("INSERT INTO Users (Login, FirstName, LastName, Email, UserType, DepartmentId, PrimaryDivisionId, PrimarySubdivisionId, PrimaryDelegateId, EvaluationRequired) " +
               "VALUES (@p0, 'Example', @p0, @p1, @p2, @p3, @p4, @p5, @p6, 'Yes')", login, login + "@example.org", userType, department, division, subdivision, primaryDelegate);

    /// <summary>
    /// Appending SELECT SCOPE_IDENTITY() returns the identity made by this statement in the same
    /// round trip, so callers get new ids without a second query.
    /// </summary>
    private static int Insert(string sql, params object[] values)
    {
        using (var command = new SqlCommand(sql + " SELECT SCOPE_IDENTITY()", connection))
        {
            // Values bind in order to @p0, @p1, …; null becomes DBNull.Value because ADO.NET does
            // not send a parameter whose value is null, and the statement would then fail for a
            // missing parameter.
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            // ExecuteScalar returns the first column of the first row of the first result set; the
            // INSERT or UPDATE yields no rows, so that value comes from the SELECT.
            object id = command.ExecuteScalar();
            // NULL, as after an UPDATE, becomes 0; Convert.ToInt32 accepts whatever numeric type
            // the identity comes back as.
            return id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }
    }
}
