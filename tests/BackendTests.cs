/*
 * Exercises the backend's request dispatcher in two ways: in-process through a StdioDispatcher
 * built by StdioHost over a migrated database in a new temp folder, and as a separate dotnet
 * process spoken to by JSON lines on stdin and stdout. Start sets the data folder and test licence
 * as environment variables only while the service provider is built and migrated. Call sends one
 * request, fails the test on any dispatcher error and returns the parsed JSON result. The tests
 * cover startup and shutdown, task progress and cancel, the licence gate, and the connection
 * routes against a local PostgreSQL server.
 */
using System.Diagnostics;
using DraraVia.Controllers;
using DraraVia.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Npgsql;
using WebApplication1.Stdio;
using Xunit;

namespace Tests;

// The backend (009) through StdioDispatcher as StdioHost builds it, on a fresh data folder each time.
// Its settings come from environment variables, so these tests stay in one class (run one at a time).
public partial class BackendTests
{
    /// <summary>
    /// Both variables are cleared in finally whatever happens, so anything that reads them after
    /// this method returns sees them unset; settings must be taken while the provider is built and
    /// the database migrated.
    /// </summary>
    private static StdioDispatcher Start(string dataFolder, string testLicence)
    {
        Environment.SetEnvironmentVariable("PGCOMPARE_DATA_FOLDER", dataFolder);
        Environment.SetEnvironmentVariable("PGCOMPARE_TEST_LICENCE", testLicence);
        try
        {
            var sp = StdioHost.BuildServiceProvider();
            using (var scope = sp.CreateScope())
                scope.ServiceProvider.GetRequiredService<PgCompareContext>().Database.Migrate();
            return new StdioDispatcher(sp);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PGCOMPARE_TEST_LICENCE", null);
            Environment.SetEnvironmentVariable("PGCOMPARE_DATA_FOLDER", null);
        }
    }

    private static string NewFolder() => Directory.CreateTempSubdirectory("pgc_backend_").FullName;

    /// <summary>
    /// DispatchAsync returns a result string and an error string, and the error must be null. A
    /// route that reports an error therefore fails the test here, while a route that throws passes
    /// the exception up. A null body is sent as no JSON token at all.
    /// </summary>
    private static async Task<JToken> Call(StdioDispatcher d, string method, string path, object body = null)
    {
        var (result, error) = await d.DispatchAsync(method, path, [], body == null ? null : JToken.FromObject(body));
        Assert.Null(error);
        return JToken.Parse(result);
    }

    /// <summary>
    /// Runs this build's backend assembly as a child process with every standard stream redirected.
    /// The licence and test-mode variables are removed from the child's environment, so it starts
    /// as a user would, with only the data folder set.
    /// </summary>
    private static Process StartProgram(string dataFolder)
    {
        var dll = typeof(StdioDispatcher).Assembly.Location;
        var psi = new ProcessStartInfo("dotnet", $"\"{dll}\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        psi.Environment["PGCOMPARE_DATA_FOLDER"] = dataFolder;
        psi.Environment.Remove("PGCOMPARE_TEST_LICENCE");
        psi.Environment.Remove("PGCOMPARE_TEST_MODE");
        var p = Process.Start(psi)!;
        // Standard error is read and discarded from the start; a redirected stream that nobody
        // reads could fill its pipe and stall the child.
        p.ErrorDataReceived += (_, _) => { };
        p.BeginErrorReadLine();
        return p;
    }

    [Fact]
    public async Task Start_PrintsReady_AnswersALine_TwiceOnOneFolder_AndKillEndsIt()
    {
        var folder = NewFolder();
        using var first = StartProgram(folder);
        Assert.Equal("{\"type\":\"ready\"}", await first.StandardOutput.ReadLineAsync());
        using var second = StartProgram(folder);   // same SQLite file, already migrated
        Assert.Equal("{\"type\":\"ready\"}", await second.StandardOutput.ReadLineAsync());

        await second.StandardInput.WriteLineAsync("{\"id\":\"7\",\"method\":\"GET\",\"path\":\"/api/connections\"}");
        // The reply echoes the request's id so the caller can pair answers with requests; a new
        // data folder has no connections, so the result is an empty array.
        var reply = JObject.Parse(await second.StandardOutput.ReadLineAsync());
        Assert.Equal("7", (string)reply["id"]);
        Assert.Empty((JArray)reply["result"]);

        // The kill route ends the first process on its own, without its stdin being closed.
        await first.StandardInput.WriteLineAsync("{\"id\":\"k\",\"method\":\"GET\",\"path\":\"/api/tasks/kill\"}");
        Assert.True(first.WaitForExit(20000));
        second.StandardInput.Close();               // the UI closing stdin ends the loop
        Assert.True(second.WaitForExit(20000));
        // Exit code 0 shows that end of input is treated as a normal shutdown.
        Assert.Equal(0, second.ExitCode);
    }

    [Fact]
    public async Task Tasks_GetProgressCancelPing()
    {
        var d = Start(NewFolder(), "active");
        Assert.NotNull((await Call(d, "GET", "/api/tasks/ping"))["version"]);

        // The task is made through a separate TaskService instance, yet the dispatcher's lookups
        // below find it by job id, so the test relies on task state being shared beyond one
        // instance.
        var tasks = new TaskService();
        var task = tasks.CreateTask();
        var jobId = "test-" + Guid.NewGuid().ToString("N");
        tasks.UpdateTaskJobId(task.Id, jobId);
        var changes = 0;
        // OnChanged is a static hook, so it is reset in finally to keep the counting callback from
        // outliving this test.
        AppTask.OnChanged = t => { if (t == task) changes++; };
        try
        {
            tasks.AddProgressMessage(jobId, "Taking snapshot");
            Assert.True(changes >= 2);   // message and counter each raise task:update
        }
        finally { AppTask.OnChanged = null; }

        var got = await Call(d, "GET", $"/api/tasks/{jobId}");
        Assert.True((bool)got["isRunning"]);
        var progress = await Call(d, "GET", $"/api/tasks/{jobId}/progress");
        Assert.Equal("Taking snapshot", (string)progress["progressMessages"][0]);
        // One progress message counts as one update.
        Assert.Equal(1, (int)progress["numProgressUpdates"]);

        // After cancel, the same task reports cancelled and no longer running.
        await Call(d, "GET", $"/api/tasks/{jobId}/cancel");
        got = await Call(d, "GET", $"/api/tasks/{jobId}");
        Assert.True((bool)got["isCancelled"]);
        Assert.False((bool)got["isRunning"]);
    }

    [Fact]
    public async Task Licence_InactiveOnANewMachine_AKeyIsRefused_AndTheGateRules()
    {
        // A null licence variable leaves the licence inactive, as on a machine that never
        // activated one.
        var d = Start(NewFolder(), null);   // as a user starts it
        var info = await Call(d, "GET", "/api/licence");
        Assert.False((bool)info["licenceActive"]);

        // A badly signed key makes the dispatcher throw rather than return an error string.
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(
            () => d.DispatchAsync("POST", "/api/licence", [], JToken.FromObject(new { licenceJwt = "not.a.key" })));
        Assert.Equal("Invalid licence signature", ex.Message);
        // A gated route does not run; the error string comes back in place of a result.
        var (_, gated) = await d.DispatchAsync("POST", "/api/projects", [], JToken.FromObject(new { name = "p" }));
        Assert.Equal("Licence not active", gated);

        // Creating projects, reports, script folders and pipeline runs needs an active licence;
        // reads, licence activation, deletes and adding a connection do not.
        Assert.True(StdioDispatcher.RequiresActiveLicence("POST", "/api/projects", null));
        Assert.True(StdioDispatcher.RequiresActiveLicence("POST", "/api/comparisons/3/report", null));
        Assert.True(StdioDispatcher.RequiresActiveLicence("POST", "/api/connections/3/createScriptsFolder", null));
        Assert.True(StdioDispatcher.RequiresActiveLicence("POST", "/api/pipelines/2/run", null));
        Assert.False(StdioDispatcher.RequiresActiveLicence("GET", "/api/pipelines/2", null));
        Assert.False(StdioDispatcher.RequiresActiveLicence("POST", "/api/licence", null));
        Assert.False(StdioDispatcher.RequiresActiveLicence("DELETE", "/api/projects/4", null));
        Assert.False(StdioDispatcher.RequiresActiveLicence("POST", "/api/connections", null));
    }

    [Fact]
    public async Task Connections_AgainstLocalPostgres()
    {
        var d = Start(NewFolder(), "active");
        // The test setup's server connection string supplies host, port and credentials; the port
        // is sent as a string.
        var server = new NpgsqlConnectionStringBuilder(PgTestDatabase.ServerConnectionString);
        var details = new
        {
            name = "local", host = server.Host, port = server.Port.ToString(), username = server.Username,
            password = server.Password, database = server.Database,
        };

        var created = await Call(d, "POST", "/api/connections", details);
        int id = (int)created["id"];
        Assert.Contains(await Call(d, "GET", "/api/connections"), c => (int)c["id"] == id);
        Assert.Equal("local", (string)(await Call(d, "GET", $"/api/connections/{id}"))["name"]);
        // PUT sends the whole record with only the database changed, and the next GET shows that
        // change kept.
        await Call(d, "PUT", $"/api/connections/{id}", new { details.name, details.host, details.port, details.username, details.password, database = "postgres" });
        Assert.Equal("postgres", (string)(await Call(d, "GET", $"/api/connections/{id}"))["database"]);

        Assert.True((bool)(await Call(d, "GET", $"/api/connections/{id}/test"))["success"]);
        // Details can also be tested, and their databases listed, without saving them, through the
        // routes that take a body.
        Assert.True((bool)(await Call(d, "POST", "/api/connections/test", details))["success"]);
        // A wrong password gives a failed result whose error mentions the password, not a
        // dispatcher error.
        var refused = await Call(d, "POST", "/api/connections/test",
            new { details.name, details.host, details.port, details.username, password = "wrong-password", details.database });
        Assert.False((bool)refused["success"]);
        Assert.Contains("password", (string)refused["error"], StringComparison.OrdinalIgnoreCase);

        Assert.Contains("postgres", (await Call(d, "GET", $"/api/connections/{id}/databases"))["databases"].Values<string>());
        Assert.Contains("postgres", (await Call(d, "POST", "/api/connections/databases", details))["databases"].Values<string>());

        // A random 12-character suffix keeps the database name unique between runs; the finally
        // block drops it even when an assertion fails.
        var dbName = "pgc_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        try
        {
            var made = await Call(d, "POST", $"/api/connections/{id}/databases/create", new { databaseName = dbName });
            Assert.Equal(dbName, (string)made["databaseName"]);
            PgTestDatabase.Execute(new NpgsqlConnectionStringBuilder(server.ConnectionString) { Database = dbName, Pooling = false }.ConnectionString,
                "CREATE SCHEMA app; CREATE TABLE app.t (id int)");
            var counts = (await Call(d, "GET", $"/api/connections/{id}/databaseobjectcounts"))["counts"];
            Assert.True((long)counts[dbName] >= 1);
            var schemas = await Call(d, "GET", $"/api/connections/{id}/{dbName}/schemas");
            Assert.Contains("app", schemas["schemas"].Values<string>());
            // On success the error field is the empty string, not null.
            Assert.Equal("", (string)schemas["error"]);
        }
        finally
        {
            // Idle pooled connections in this process are closed first; WITH (FORCE) ends any
            // session still open on the database so the drop is not refused.
            NpgsqlConnection.ClearAllPools();
            PgTestDatabase.Execute(server.ConnectionString, $"DROP DATABASE IF EXISTS {dbName} WITH (FORCE)");
        }

        Assert.Empty((await Call(d, "GET", $"/api/connections/{id}/dependents"))["projectsDependingOnConnectionDetails"]);
        Assert.IsType<JArray>(await Call(d, "GET", "/api/connections/detect"));

        await Call(d, "DELETE", $"/api/connections/{id}");
        // Fetching a deleted connection gives a JSON null result, not an error.
        Assert.Equal(JTokenType.Null, (await Call(d, "GET", $"/api/connections/{id}")).Type);
    }
}
