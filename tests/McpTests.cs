/*
 * Runs the command-line app's MCP server inside the test process and drives it as a client over
 * newline-delimited JSON-RPC. Serve swaps the process's descriptors 0 and 1 for two pipes through
 * libc calls, starts the server on a worker task and completes the handshake. It then sends each
 * request with a rising id and restores the real descriptors once initialize is answered and again
 * on exit. Result and Refused read a tool call's answer as success JSON or as the generic error.
 * Environments are registered beforehand through the Pgc helper, and each test checks one or more
 * tools against live test databases.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Win32.SafeHandles;
using Xunit;
using static Tests.CliTests;

namespace Tests;

// `pgc mcp serve` as the start runs it behind the licence check (GalteVel.Program.CreateApp), spoken to as an MCP client
// does: JSON-RPC lines on stdin, answers on stdout. The SDK's stdio transport opens the process's own standard streams
// (fd 0 and 1), so for the start of a run fd 0 and 1 point at pipes of the test, until the server has answered initialize.
[Collection("pgc")]
public sealed class McpTests : PgcHome
{
    public McpTests() : base("pgc-mcp-") { }

    /// <summary>
    /// pipe2 fills its array with a read end at index 0 and a write end at index 1, and dup and
    /// dup2 copy descriptors. Serve uses these to save and replace fds 0 and 1. That swap affects
    /// the whole process, which is why these tests share the pgc collection, whose members xUnit
    /// runs one at a time.
    /// </summary>
    [DllImport("libc", SetLastError = true)] private static extern int pipe2(int[] fds, int flags);
    [DllImport("libc", SetLastError = true)] private static extern int dup(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int dup2(int fd, int fd2);
    [DllImport("libc")] private static extern int close(int fd);

    /// <summary>
    /// Builds a JSON-RPC request without an id; Send adds the id just before writing it.
    /// </summary>
    private static JsonObject Request(string method, object parameters) =>
        new() { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = JsonSerializer.SerializeToNode(parameters) };

    private static JsonObject Call(string tool, object arguments) => Request("tools/call", new { name = tool, arguments });

    // Runs `pgc mcp serve <options>`: initialize, notifications/initialized, then each request; returns each answer's
    // result (or error), and checks that the server ends with 0 once stdin closes.
    private static JsonNode[] Serve(string[] options, params JsonObject[] requests)
    {
        // Buffered console output is written out while fd 1 is still the real stdout; otherwise it
        // could reach the output pipe after the swap, where every line must parse as JSON-RPC.
        Console.Out.Flush();
        int[] input = new int[2], output = new int[2];
        Assert.Equal(0, pipe2(input, 0x80000));   // O_CLOEXEC
        Assert.Equal(0, pipe2(output, 0x80000));
        // The real fds 0 and 1 are saved as new descriptors first. The pipe ends placed on 0 and 1
        // are then closed under their own numbers, so 0 and 1 hold the only copies and closing the
        // writer later gives the server end of input.
        int oldIn = dup(0), oldOut = dup(1);
        dup2(input[0], 0);
        dup2(output[1], 1);
        close(input[0]);
        close(output[1]);
        var restored = false;
        // Restore puts the saved descriptors back on 0 and 1 and closes the copies; the flag makes
        // the second call in finally do nothing.
        void Restore()
        {
            if (restored) return;
            dup2(oldIn, 0);
            dup2(oldOut, 1);
            close(oldIn);
            close(oldOut);
            restored = true;
        }

        // A buffer size of 1 and AutoFlush send each line at once, and the newline is a bare \n
        // for line framing. The writer is not in a using because it is disposed explicitly to end
        // the server's input.
        var writer = new StreamWriter(new FileStream(new SafeFileHandle(input[1], true), FileAccess.Write, 1)) { AutoFlush = true, NewLine = "\n" };
        using var reader = new StreamReader(new FileStream(new SafeFileHandle(output[0], true), FileAccess.Read, 1));
        try
        {
            // RunAsync gets mcp serve followed by the given options and returns the exit code that
            // is awaited below.
            var server = Task.Run(() => GalteVel.Program.CreateApp().RunAsync(["mcp", "serve", .. options]));
            JsonNode Send(int id, JsonObject request)
            {
                request["id"] = id;
                writer.WriteLine(request.ToJsonString());
                // Lines with a missing or different id, such as notifications, are skipped until
                // the answer to this id arrives. Each read gives up after 60 seconds, and a null
                // line means the server closed its output.
                while (true)
                {
                    var line = reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(60)).Result;
                    Assert.NotNull(line);
                    var answer = JsonNode.Parse(line)!;   // every line on stdout must be JSON-RPC
                    if (answer["id"]?.GetValue<int>() == id)
                        return answer["result"] ?? answer["error"];
                }
            }

            var init = Send(0, Request("initialize", new { protocolVersion = "2025-06-18", capabilities = new { }, clientInfo = new { name = "tests", version = "1" } }));
            // The descriptors go back as soon as initialize is answered, so anything the test
            // writes afterwards reaches the real stdout.
            Restore();
            Assert.Equal("PostgresCompare", (string)init["serverInfo"]["name"]);
            // The initialized notification carries no id and gets no answer, so it is written
            // directly rather than through Send.
            writer.WriteLine(new JsonObject { ["jsonrpc"] = "2.0", ["method"] = "notifications/initialized" }.ToJsonString());
            // Requests take ids 1, 2 and onward, since id 0 was the initialize.
            var answers = requests.Select((r, i) => Send(i + 1, r)).ToArray();
            // Closing the writer ends the server's input, and the server must then finish with
            // exit code 0 within 30 seconds.
            writer.Dispose();
            Assert.Equal(0, server.WaitAsync(TimeSpan.FromSeconds(30)).Result);
            return answers;
        }
        finally
        {
            // On failure the descriptors are still restored and the pipe closed, so later tests
            // get the real stdin and stdout back.
            Restore();
            writer.Dispose();
        }
    }

    // A tool's answer: the JSON its text content holds.
    private static JsonNode Result(JsonNode answer)
    {
        // isError may be absent, so only an explicit true fails; the first content item's text
        // must itself be JSON.
        Assert.NotEqual(true, (bool?)answer["isError"]);
        return JsonNode.Parse((string)answer["content"][0]["text"]);
    }

    // A tool that throws answers isError; the SDK (2.4.0) hides the exception's message from the client.
    private static void Refused(JsonNode answer, string tool)
    {
        Assert.True((bool?)answer["isError"] == true, answer.ToJsonString());
        Assert.Equal($"An error occurred invoking '{tool}'.", (string)answer["content"][0]["text"]);
    }

    [Fact]
    public void ToolsListAndListEnvironments()
    {
        // The environment is stored through the CLI before the server starts, with a URI, a
        // read-only flag and a description that list_environments must report back.
        Assert.Equal(0, Pgc("env", "add", "dev", "--uri", "postgres://u:p@db.example:5433/app", "--readonly", "--description", "Dev").Code);

        var answers = Serve([], Request("tools/list", new { }), Call("list_environments", new { }));

        var names = answers[0]["tools"].AsArray().Select(t => (string)t["name"]).Order().ToList();
        // Exactly these ten tool names, sorted, and no others.
        Assert.Equal(["apply_migration", "compare_schemas", "create_snapshot", "detect_drift", "explain_difference", "generate_migration", "get_schema", "health_check", "list_environments", "validate_sql"], names);
        var env = Result(answers[1])["environments"][0];
        Assert.Equal("dev", (string)env["name"]);
        // Host and database are taken apart from the stored URI.
        Assert.Equal("db.example", (string)env["host"]);
        Assert.Equal("app", (string)env["database"]);
        Assert.True((bool)env["readonly_"]);
        Assert.Equal("Dev", (string)env["description"]);
    }

    private const string Schema = """
        CREATE TABLE customers (id int PRIMARY KEY, email text UNIQUE, age int CHECK (age > 0));
        CREATE TABLE orders (id int PRIMARY KEY, customer_id int REFERENCES customers (id));
        CREATE INDEX orders_customer ON orders (customer_id);
        CREATE VIEW adults AS SELECT id FROM customers WHERE age >= 18;
        CREATE FUNCTION add_one(i int) RETURNS int LANGUAGE sql AS 'SELECT i + 1';
        """;

    [Fact]
    public void ValidateSqlCountsStatementsAndWarns()
    {
        // The five statements are BEGIN, CREATE, ALTER, DROP and TRUNCATE, each counted once by
        // kind; the lone BEGIN with no COMMIT produces the unbalanced warning.
        var result = Result(Serve([], Call("validate_sql", new { sql = "BEGIN; CREATE TABLE a (x int); ALTER TABLE a ADD y int; DROP TABLE b; TRUNCATE c;" }))[0]);
        Assert.Equal(5, (int)result["statement_count"]);
        Assert.Equal(1, (int)result["create_count"]);
        Assert.Equal(1, (int)result["alter_count"]);
        Assert.Equal(1, (int)result["drop_count"]);
        var warnings = result["warnings"].AsArray().Select(w => (string)w).ToList();
        Assert.Contains("Script contains TRUNCATE statement", warnings);
        Assert.Contains(warnings, w => w.StartsWith("Unbalanced transactions: 1 BEGIN, 0 COMMIT"));
    }

    [Fact]
    public void HealthCheckAnEnvironmentAndOneThatDoesNotExist()
    {
        using var db = new PgTestDatabase();
        Assert.Equal(0, Pgc("env", "add", "test", "--uri", Uri(db)).Code);

        // An @ target names a stored environment. With no target, every stored environment is
        // checked, and an unknown name makes the tool fail.
        var answers = Serve([], Call("health_check", new { target = "@test" }), Call("health_check", new { }), Call("health_check", new { target = "@nosuchenv" }));

        var one = Result(answers[0]);
        Assert.True((bool)one["success"]);
        Assert.StartsWith("PostgreSQL", (string)one["version"]);
        var all = Result(answers[1])["results"].AsArray();
        Assert.Equal("test", (string)Assert.Single(all)["environment"]);
        Refused(answers[2], "health_check");
    }

    [Fact]
    public void GetSchemaDescribesTablesViewsFunctionsAndIndexes()
    {
        using var db = new PgTestDatabase(Schema);

        // A URI can be given directly instead of an environment, and schemas limits the
        // description to public.
        var result = Result(Serve([], Call("get_schema", new { source = Uri(db), schemas = "public" }))[0]);

        Assert.Equal(2, (int)result["summary"]["tables"]);
        Assert.Equal(1, (int)result["summary"]["views"]);
        Assert.Equal(1, (int)result["summary"]["functions"]);
        var customers = result["tables"].AsArray().Single(t => (string)t["name"] == "customers");
        Assert.True((bool)customers["columns"].AsArray().Single(c => (string)c["name"] == "id")["is_primary_key"]);
        Assert.Equal("email", (string)customers["unique_constraints"][0]["columns"][0]);
        // The check expression appears as PostgreSQL prints it, with parentheses.
        Assert.Equal("(age > 0)", (string)customers["check_constraints"][0]["expression"]);
        var orders = result["tables"].AsArray().Single(t => (string)t["name"] == "orders");
        Assert.Equal("public.customers", (string)orders["foreign_keys"][0]["references"]);
        // int in the function's declaration is reported by its catalog name, integer.
        Assert.Equal("integer", (string)result["functions"][0]["return_type"]);
        Assert.Contains(result["indexes"].AsArray(), i => (string)i["name"] == "orders_customer" && (string)i["columns"][0] == "customer_id");
    }

    [Fact]
    public void CreateSnapshotThenDetectDrift()
    {
        // The stored snapshot keeps its arrays (a function's argument types) when it is read back.
        using var db = new PgTestDatabase(Schema + "CREATE FUNCTION add(a int, b int) RETURNS int LANGUAGE sql AS 'SELECT a + b';");
        Assert.Equal(0, Pgc("env", "add", "prod", "--uri", Uri(db)).Code);

        // The snapshot is written to the test folder as the given name plus .json, and its path is
        // returned.
        var snapshot = Result(Serve([], Call("create_snapshot", new { source = "@prod", name = "baseline", outputDir = m_Dir }))[0]);
        var path = Path.Combine(m_Dir, "baseline.json");
        Assert.Equal(path, (string)snapshot["filePath"]);
        Assert.True(File.Exists(path));
        Assert.Equal(2, (int)snapshot["snapshot"]["objectCounts"]["tables"]);

        // After the snapshot, one table is added and the view dropped, so drift must show exactly
        // one new object and one removed object, with none modified.
        db.Execute("CREATE TABLE audit (id int); DROP VIEW adults;");
        var drift = Result(Serve([], Call("detect_drift", new { target = "@prod", baseline = path }))[0]);

        Assert.True((bool)drift["driftDetected"]);
        // The baseline's source is the database name, and its target is the environment name.
        Assert.Equal(db.Name, (string)drift["baselineSource"]);
        Assert.Equal("prod", (string)drift["baselineTarget"]);
        var changes = drift["outOfBandChanges"].AsArray();
        Assert.Equal("new_object", (string)changes.Single(c => (string)c["objectName"] == "public.audit")["changeType"]);
        Assert.Equal("removed_object", (string)changes.Single(c => (string)c["objectName"] == "public.adults")["changeType"]);
        Assert.Equal(1, (int)drift["stats"]["added"]);
        Assert.Equal(1, (int)drift["stats"]["removed"]);
        Assert.Equal(0, (int)drift["stats"]["modified"]);
    }

    [Fact]
    public void ApplyMigrationRunsTheScriptAndIsRefusedUnderReadOnly()
    {
        using var db = new PgTestDatabase();
        Assert.Equal(0, Pgc("env", "add", "dev", "--uri", Uri(db)).Code);
        const string Sql = "CREATE TABLE applied (id int); INSERT INTO applied VALUES (1);";

        // In read-only mode apply_migration fails even for a dry run.
        Refused(Serve(["--read-only"], Call("apply_migration", new { target = "@dev", sql = Sql, dryRun = true }))[0], "apply_migration");

        // One server run handles both calls. The dry run only validates, counting two statements
        // with one CREATE, and the second call applies the script.
        var answers = Serve([], Call("apply_migration", new { target = "@dev", sql = Sql, dryRun = true }), Call("apply_migration", new { target = "@dev", sql = Sql }));
        var dry = Result(answers[0]);
        Assert.Equal(2, (int)dry["validation"]["statements"]);
        Assert.Equal(1, (int)dry["validation"]["creates"]);
        var applied = Result(answers[1]);
        Assert.True((bool)applied["applied"]);
        using var connection = db.Open();
        using var command = new Npgsql.NpgsqlCommand("SELECT count(*) FROM applied", connection);
        // count(*) comes back as a long.
        Assert.Equal(1L, command.ExecuteScalar());
    }

    // source: Schema and a table audit; target: Schema with adults for age >= 21, and a table legacy.
    private static (PgTestDatabase Source, PgTestDatabase Target) TwoDatabases() =>
        (new PgTestDatabase(Schema + "CREATE TABLE audit (id int, at timestamptz);"),
         new PgTestDatabase(Schema.Replace("age >= 18", "age >= 21") + "CREATE TABLE legacy (id int);"));

    [Fact]
    public void CompareSchemasListsTheDifferences()
    {
        var (source, target) = TwoDatabases();
        using var _ = source;
        using var __ = target;

        var answers = Serve([], Call("compare_schemas", new { source = Uri(source), target = Uri(target) }),
            Call("compare_schemas", new { source = Uri(source), target = Uri(target), only = "tables", excludePattern = "leg*" }));

        var result = Result(answers[0]);
        Assert.True((bool)result["hasDifferences"]);
        var differences = result["differences"].AsArray().ToDictionary(d => (string)d["name"], d => (string)d["diffType"]);
        // diffType is read from the source's side: audit exists only in the source, legacy only in
        // the target, and adults differs in its query.
        Assert.Equal("added", differences["audit"]);
        Assert.Equal("removed", differences["legacy"]);
        Assert.Equal("modified", differences["adults"]);
        // only and excludePattern narrow the list. Keeping tables alone drops the adults view, and
        // leg* removes legacy, leaving audit.
        Assert.Equal(["audit"], Result(answers[1])["differences"].AsArray().Select(d => (string)d["name"]));
    }

    [Fact]
    public void GenerateMigrationGivesTheScriptThatMakesTheTargetLikeTheSource()
    {
        var (source, target) = TwoDatabases();
        using var _ = source;
        using var __ = target;

        var script = (string)Result(Serve([], Call("generate_migration", new { source = Uri(source), target = Uri(target) }))[0])["script"];
        Assert.Contains("audit", script);
        // The generated script is applied to the target, and a new comparison then finds no
        // difference at all, so the script also covers legacy and the adults view.
        Assert.True((bool)Result(Serve([], Call("apply_migration", new { target = Uri(target), sql = script }))[0])["applied"]);

        Assert.False((bool)Result(Serve([], Call("compare_schemas", new { source = Uri(source), target = Uri(target) }))[0])["hasDifferences"]);
    }

    [Fact]
    public void ExplainDifferenceGivesTheObjectsPropertyValues()
    {
        var (source, target) = TwoDatabases();
        using var _ = source;
        using var __ = target;

        var answers = Serve([], Call("explain_difference", new { source = Uri(source), target = Uri(target), @object = "public.adults" }),
            Call("explain_difference", new { source = Uri(source), target = Uri(target), @object = "public.nosuch" }));

        var result = Result(answers[0]);
        Assert.Equal("View", (string)result["objectType"]);
        Assert.Equal("modified", (string)result["diffType"]);
        // The Query property holds each side's view text, with 18 in the source and 21 in the
        // target.
        var query = result["propertyDiffs"].AsArray().Single(p => (string)p["property"] == "Query");
        Assert.Contains("age >= 18", (string)query["sourceValue"]);
        Assert.Contains("age >= 21", (string)query["targetValue"]);
        Assert.Contains("adults", (string)result["migrationFragment"]);
        // An object in neither database gives found false rather than a failed call.
        Assert.False((bool)Result(answers[1])["found"]);
    }
}
