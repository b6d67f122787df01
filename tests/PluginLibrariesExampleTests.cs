/*
 * Runs the example program under mono, passing the test database's connection string, and checks
 * its console output for the lines each Elrerex and Priraria plugin and query printed. The
 * department tag the example prints ties the expected logins to the data that run made.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>The README's example for the Elrerex and Priraria plugin libraries, run on Mono against the test run's database.</summary>
public class PluginLibrariesExampleTests
{
    [Fact]
    public void ExampleRunsThePluginsAndQueriesOnTheDataItMakes()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(root.FullName, "examples"))) root = root.Parent;
        var folder = Path.Combine(root.FullName, "examples", "PluginLibraries", "bin", "Debug");
        // File.Delete does not throw when the file is absent, so this also works on the first run.
        File.Delete(Path.Combine(folder, "configuration.serialized"));
        var start = new ProcessStartInfo("mono") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add("PluginLibrariesExample.exe");
        start.ArgumentList.Add(Db.ConnectionString);

        using var process = Process.Start(start);
        // Standard output is read to the end before WaitForExit, so the child cannot block on a
        // full pipe; standard error is read only to build the failure message.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.True(process.ExitCode == 0, output + process.StandardError.ReadToEnd());
        // The tag is the word in parentheses after "made department N", and it appears in every
        // login the example made.
        var tag = Regex.Match(output, @"made department \d+ \((\w+)\)").Groups[1].Value;
        Assert.Contains("Elrerex NavigationPlugin.GetStartPage(Department Chair) = ~/DelegateQueue.aspx", output);
        Assert.Contains($"Elrerex SubmitterUsersWhoNeedReminderQuery: 1 [late{tag}]", output);
        Assert.Contains($"Priraria ReviewerUsersWhoNeedReminderQuery: 1 [subchief{tag}]", output);
        Assert.Contains($"Priraria DelegateQueueItemsForSubdivisionChiefQuery: 2 [faculty{tag}, Example, late{tag}, Example]", output);
        Assert.Contains("Elrerex AssessmentsPlugin.GetAssessmentOfResponseFromUser: new = True", output);
    }
}
