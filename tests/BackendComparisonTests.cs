/*
 * End-to-end tests of the backend's schema comparison features, run through a StdioDispatcher
 * against real PostgreSQL databases built from XSql and YSql. Each test registers a saved
 * connection per database with AddConnection, then starts comparisons or snapshots. Those run as
 * background tasks, and WaitTask polls them until they finish. Only then does the test read the
 * stored result through further routes and check it. The start routes return the task under
 * different keys ("message", "taskHref" or "jobId") and the result id under "comparisonId",
 * "comparisonResultId" or the task's "resourceId". Each test tracks which pair of keys its route
 * uses.
 */
using Newtonsoft.Json.Linq;
using Npgsql;
using WebApplication1.Stdio;
using Xunit;

namespace Tests;

// Projects, comparisons and snapshots of the backend (009), on databases made here. Same class as BackendTests
// (its settings come from environment variables, so these run one at a time).
public partial class BackendTests
{
    /// <summary>
    /// The two schemas differ on purpose. In X, customer has name text NOT NULL and an email
    /// column, and orders carries a foreign key and an index. In Y, name is varchar(50), there is
    /// no email, orders has no key, and there is an extra legacy table. The view names exists only
    /// in X. These differences drive the expected statuses below: legacy is "Only in Y", customer
    /// is "Different" and names is "Only in X".
    /// </summary>
    private const string XSql = "CREATE SCHEMA app; CREATE TABLE app.customer (id int PRIMARY KEY, name text NOT NULL, email text);"
        + " CREATE TABLE app.orders (id int PRIMARY KEY, customer_id int REFERENCES app.customer (id));"
        + " CREATE INDEX orders_customer ON app.orders (customer_id); CREATE VIEW app.names AS SELECT name FROM app.customer;";
    private const string YSql = "CREATE SCHEMA app; CREATE TABLE app.customer (id int PRIMARY KEY, name varchar(50));"
        + " CREATE TABLE app.orders (id int PRIMARY KEY, customer_id int); CREATE TABLE app.legacy (id int);";

    /// <summary>
    /// Reuses the host, port and credentials of the test server but points at the given database.
    /// The connection is named after that database, so each call makes a distinct entry, and the
    /// saved id is returned.
    /// </summary>
    private static async Task<int> AddConnection(StdioDispatcher d, string database)
    {
        var server = new NpgsqlConnectionStringBuilder(PgTestDatabase.ServerConnectionString);
        var created = await Call(d, "POST", "/api/connections", new
        {
            name = database, host = server.Host, port = server.Port.ToString(), username = server.Username,
            password = server.Password, database,
        });
        return (int)created["id"];
    }

    // Polls a task (its href or its jobId) until it stops running.
    private static async Task<JToken> WaitTask(StdioDispatcher d, string href)
    {
        // Accepts a full href or a bare job id: the sample project test passes "jobId", which
        // needs the "/api/tasks/" prefix added.
        if (!href.StartsWith("/api/tasks/")) href = "/api/tasks/" + href;
        // 600 polls, each followed by a 100 ms delay, give about a minute plus request time before
        // the TimeoutException.
        for (var i = 0; i < 600; i++)
        {
            var task = await Call(d, "GET", href);
            // Returns as soon as the task stops running, whether it succeeded or failed; callers
            // decide by checking "isComplete" and "errorMessage".
            if (!(bool)task["isRunning"]) return task;
            await Task.Delay(100);
        }
        throw new TimeoutException(href);
    }

    [Fact]
    public async Task Projects_CreateCompareListUpdateDelete()
    {
        using var x = new PgTestDatabase(XSql);
        using var y = new PgTestDatabase(YSql);
        var d = Start(NewFolder(), "active");
        int xc = await AddConnection(d, x.Name), yc = await AddConnection(d, y.Name);

        var project = await Call(d, "POST", "/api/projects", new
        {
            name = "p", xConnectionId = xc, yConnectionId = yc, xDatabaseToCompare = x.Name, yDatabaseToCompare = y.Name,
        });
        int pid = (int)project["projectId"];
        Assert.Contains(await Call(d, "GET", "/api/projects"), p => (int)p["projectId"] == pid);

        // Starting a project comparison is a GET. The reply carries the task href in "message" and
        // the new comparison's id in "comparisonId".
        var started = await Call(d, "GET", $"/api/projects/{pid}/compare");
        var task = await WaitTask(d, (string)started["message"]);
        // Passing errorMessage as the assertion message makes a failed task show the backend's
        // reason.
        Assert.True((bool)task["isComplete"], (string)task["errorMessage"]);
        int cid = (int)started["comparisonId"];

        var comparison = await Call(d, "GET", $"/api/comparisons/{cid}");
        Assert.Equal("Different", (string)comparison["status"]);
        Assert.NotNull(comparison["xSnapshotId"]);
        Assert.Equal(xc, (int)comparison["xConnectionId"]);
        var items = (JArray)(await Call(d, "GET", $"/api/comparisons/{cid}/differences"))["items"];
        // Difference items use short keys, as read throughout these tests: "n" for the name, "s"
        // for the status, "t" for the type and "i" for the id.
        Assert.Contains(items, i => (string)i["n"] == "legacy" && (string)i["s"] == "Only in Y");
        Assert.Contains(items, i => (string)i["n"] == "customer" && (string)i["s"] == "Different");
        Assert.Contains(await Call(d, "GET", $"/api/projects/{pid}/comparisons"), c => (int)c["id"] == cid);
        // Only one comparison has run so far, so the project's run count must be exactly 1.
        Assert.Equal(1, (int)(await Call(d, "GET", $"/api/projects/{pid}"))["comparisonsRunCount"]);

        // The update resends the connections and databases along with the new name, so only the
        // name changes.
        await Call(d, "PUT", $"/api/projects/{pid}", new
        {
            name = "renamed", xConnectionId = xc, yConnectionId = yc, xDatabaseToCompare = x.Name, yDatabaseToCompare = y.Name,
        });
        Assert.Equal("renamed", (string)(await Call(d, "GET", $"/api/projects/{pid}"))["name"]);
        Assert.Empty(await Call(d, "GET", $"/api/projects/{pid}/deployments"));

        // Its connection gone, the comparison fails and says why.
        await Call(d, "DELETE", $"/api/connections/{yc}");
        // The start route still answers with a task and a comparison id; the failure shows up only
        // in the finished task and in the stored comparison's status.
        started = await Call(d, "GET", $"/api/projects/{pid}/compare");
        task = await WaitTask(d, (string)started["message"]);
        Assert.False((bool)task["isComplete"]);
        Assert.Contains("Connection not found", (string)task["errorMessage"]);
        Assert.Equal("Failed", (string)(await Call(d, "GET", $"/api/comparisons/{(int)started["comparisonId"]}"))["status"]);

        await Call(d, "DELETE", $"/api/projects/{pid}");
        // A deleted project reads back as a JSON null, not as an error.
        Assert.Equal(JTokenType.Null, (await Call(d, "GET", $"/api/projects/{pid}")).Type);
    }

    [Fact]
    public async Task AdHocComparison_TwoLiveDatabases_AndASqlFileAgainstALiveDatabase()
    {
        using var x = new PgTestDatabase(XSql);
        using var y = new PgTestDatabase(YSql);
        var d = Start(NewFolder(), "active");
        int xc = await AddConnection(d, x.Name), yc = await AddConnection(d, y.Name);

        // An ad hoc comparison names both sides directly, limited to schema app. Its reply uses
        // "taskHref" and "comparisonResultId" in place of the project route's keys.
        var started = await Call(d, "POST", "/api/comparisons", new
        {
            xConnectionId = xc, xDatabase = x.Name, xSchema = "app", yConnectionId = yc, yDatabase = y.Name, ySchema = "app",
        });
        var task = await WaitTask(d, (string)started["taskHref"]);
        Assert.True((bool)task["isComplete"], (string)task["errorMessage"]);
        int cid = (int)started["comparisonResultId"];
        var listed = (await Call(d, "GET", "/api/comparisons")).Single(c => (int)c["id"] == cid);
        Assert.Equal("Different", (string)listed["status"]);
        Assert.Equal("live", (string)listed["xSourceType"]);
        Assert.Equal(yc, (int)listed["yConnectionDetailsId"]);

        var file = Path.Combine(NewFolder(), "x.sql");
        // Turning each "; " into ";\n" puts every statement on its own line. The last statement
        // ends with ";" and no space, so it is left as it is.
        File.WriteAllText(file, XSql.Replace("; ", ";\n"));
        started = await Call(d, "POST", "/api/comparisons", new
        {
            xSourceType = "file", xFilePath = file, yConnectionId = yc, yDatabase = y.Name,
        });
        task = await WaitTask(d, (string)started["taskHref"]);
        Assert.True((bool)task["isComplete"], (string)task["errorMessage"]);
        cid = (int)started["comparisonResultId"];
        var comparison = await Call(d, "GET", $"/api/comparisons/{cid}");
        // For a file source, the reported database name is the file's name without its folder.
        Assert.Equal("x.sql", (string)comparison["xDatabaseName"]);
        var items = (JArray)(await Call(d, "GET", $"/api/comparisons/{cid}/differences"))["items"];
        // Only X, read from the file, holds the view names, so it is expected as "Only in X".
        Assert.Contains(items, i => (string)i["n"] == "names" && (string)i["s"] == "Only in X");

        // A recompare runs the submitted options again (here the file against the database).
        var again = await Call(d, "GET", $"/api/comparisons/{cid}/recompare");
        // The recompare reply follows the project route's keys: "message" for the task and
        // "comparisonId" for the new comparison.
        task = await WaitTask(d, (string)again["message"]);
        Assert.True((bool)task["isComplete"], (string)task["errorMessage"]);
        var recompared = await Call(d, "GET", $"/api/comparisons/{(int)again["comparisonId"]}");
        Assert.Equal("x.sql", (string)recompared["xDatabaseName"]);
        Assert.Equal("Different", (string)recompared["status"]);
    }

    [Fact]
    public async Task Snapshots_CreateListGetDelete()
    {
        using var x = new PgTestDatabase(XSql);
        var d = Start(NewFolder(), "active");
        int xc = await AddConnection(d, x.Name);

        var started = await Call(d, "POST", "/api/snapshots", new { connectionDetailsId = xc, name = "baseline" });
        // The snapshot id is not in the start reply; it is read from the finished task's
        // "resourceId".
        var task = await WaitTask(d, (string)started["taskHref"]);
        Assert.True((bool)task["isComplete"], (string)task["errorMessage"]);
        int sid = (int)task["resourceId"];

        var listed = (await Call(d, "GET", "/api/snapshots")).Single(s => (int)s["id"] == sid);
        Assert.Equal("baseline", (string)listed["name"]);
        var snapshot = await Call(d, "GET", $"/api/snapshots/{sid}");
        Assert.Equal(xc, (int)snapshot["connectionDetailsId"]);
        Assert.Contains(snapshot["cluster"]["databases"], db => (string)db["name"] == x.Name);

        // An object's DDL from the stored snapshot (the owners come from the snapshot's roles); the table's runs.
        uint Oid(string name) { using var c = x.Open(); return (uint)new NpgsqlCommand($"SELECT '{name}'::regclass::oid", c).ExecuteScalar()!; }
        var table = (string)(await Call(d, "GET", $"/api/snapshots/{sid}/0/table/{Oid("app.customer")}"))["script"];
        Assert.Contains("CREATE TABLE app.customer", table);
        Assert.Contains("OWNER TO", table);
        var view = (string)(await Call(d, "GET", $"/api/snapshots/{sid}/0/view/{Oid("app.names")}"))["script"];
        Assert.Contains("CREATE VIEW app.names AS", view);
        // The database itself is addressed by its own oid from pg_database.
        uint databaseOid; using (var c = x.Open()) databaseOid = (uint)new NpgsqlCommand("SELECT oid FROM pg_database WHERE datname = current_database()", c).ExecuteScalar()!;
        Assert.Contains("CREATE DATABASE", (string)(await Call(d, "GET", $"/api/snapshots/{sid}/0/database/{databaseOid}"))["script"]);
        // Runs the stored table script in a fresh database that holds only schema app. Finding 3
        // columns (id, name, email) shows that the script runs and carries X's full column list.
        using (var empty = new PgTestDatabase("CREATE SCHEMA app;"))
        {
            empty.Execute(table);
            using var c = empty.Open();
            Assert.Equal(3L, new NpgsqlCommand("SELECT count(*) FROM information_schema.columns WHERE table_name = 'customer'", c).ExecuteScalar());
        }

        await Call(d, "DELETE", $"/api/snapshots/{sid}");
        Assert.DoesNotContain(await Call(d, "GET", "/api/snapshots"), s => (int)s["id"] == sid);
    }

    [Fact]
    public async Task Comparisons_DifferencesScriptsRelatedSearchDeltaStarNoteDelete()
    {
        using var x = new PgTestDatabase(XSql);
        using var y = new PgTestDatabase(YSql);
        var d = Start(NewFolder(), "active");
        int xc = await AddConnection(d, x.Name), yc = await AddConnection(d, y.Name);
        // Unlike the first test, this project limits both sides to schema app.
        var project = await Call(d, "POST", "/api/projects", new
        {
            name = "p", xConnectionId = xc, yConnectionId = yc, xDatabaseToCompare = x.Name, yDatabaseToCompare = y.Name,
            xSchemaToCompare = "app", ySchemaToCompare = "app",
        });
        int pid = (int)project["projectId"];
        // Starts the project comparison, waits for its task, requires success and returns the new
        // comparison id.
        async Task<int> Compare()
        {
            var started = await Call(d, "GET", $"/api/projects/{pid}/compare");
            Assert.True((bool)(await WaitTask(d, (string)started["message"]))["isComplete"]);
            return (int)started["comparisonId"];
        }
        int first = await Compare();
        // legacy is dropped between the two runs. The first comparison still holds it and the
        // second does not, which the delta check below relies on.
        y.Execute("DROP TABLE app.legacy");
        int cid = await Compare();

        var items = (JArray)(await Call(d, "GET", $"/api/comparisons/{cid}/differences"))["items"];
        // Picks the one Table-typed item of that name; the view and the index are items of other
        // types.
        JToken Item(string name) => items.Single(i => (string)i["n"] == name && (string)i["t"] == "Table");
        int customer = (int)Item("customer")["i"], orders = (int)Item("orders")["i"];
        Assert.DoesNotContain(items, i => (string)i["n"] == "legacy");

        // Asked after customer's id, the route returns only items with a larger id. Among them,
        // orders' children list its foreign key as "New", since only X has it.
        var since = (JArray)(await Call(d, "GET", $"/api/comparisons/{cid}/differences/{customer}"))["items"];
        Assert.DoesNotContain(since, i => (int)i["i"] <= customer);
        Assert.Contains(since.Single(i => (int)i["i"] == orders)["children"], c => (string)c["name"] == "orders_customer_id_fkey" && (string)c["status"] == "New");

        var details = await Call(d, "GET", $"/api/comparisons/{cid}/differences/{customer}/details");
        Assert.Equal("Different", (string)details["status"]);
        // Among customer's children, the column name reports its X data type as text; Y's type is
        // varchar.
        var name = details["children"].Single(c => (string)c["name"] == "name");
        Assert.Contains(name["children"], p => (string)p["name"] == "DataType" && (string)p["xValue"] == "text");
        // The /children route must return the same children as /details.
        Assert.Equal(details["children"].ToString(), (await Call(d, "GET", $"/api/comparisons/{cid}/differences/{customer}/children"))["children"].ToString());

        // The change script comes back as a bare JSON string. It alters Y's customer to match X:
        // it adds email and makes name NOT NULL.
        var change = (string)await Call(d, "GET", $"/api/comparisons/{cid}/differences/{customer}/change");
        Assert.Contains("ADD COLUMN email text", change);
        Assert.Contains("ALTER COLUMN name SET NOT NULL", change);
        // Returns both sides' CREATE scripts under "x" and "y". Y's varchar(50) is written in
        // PostgreSQL's long form, character varying(50).
        var create = await Call(d, "GET", $"/api/comparisons/{cid}/differences/{customer}/create");
        Assert.Contains("email text", (string)create["x"]);
        Assert.Contains("character varying(50)", (string)create["y"]);
        // The details give each side's oid under "x" and "y". Addressing the difference by those
        // two oids yields the same X script, here under "xScript".
        var byOids = await Call(d, "GET", $"/api/comparisons/{cid}/differences/{(uint)details["x"]}/{(uint)details["y"]}/create");
        Assert.Equal((string)create["x"], (string)byOids["xScript"]);

        // orders depends on customer through its foreign key, and the index orders_customer
        // depends on orders.
        var related = await Call(d, "GET", $"/api/comparisons/{cid}/differences/{orders}/related");
        Assert.Equal(customer, (int)related["dependencies"].Single()["differenceId"]);
        Assert.Contains(related["dependents"], r => (string)r["name"] == "orders_customer");

        Assert.Equal(4, (int)(await Call(d, "GET", $"/api/comparisons/{cid}/statistics"))["totalObjectCount"]);
        // Calls DispatchAsync directly because query parameters go in as key/value pairs. The raw
        // JSON string result is then parsed here.
        var (search, _) = await d.DispatchAsync("GET", "/api/comparisons/search", [new("q", "cust")], null);
        Assert.All(JArray.Parse(search), r => Assert.Equal(cid, (int)r["comparisonId"]));
        var (delta, _) = await d.DispatchAsync("GET", "/api/comparisons/delta",
            [new("comparisonAId", first.ToString()), new("comparisonBId", cid.ToString()), new("projectId", pid.ToString())], null);
        // legacy was present in the first comparison and gone from the second, so the delta
        // between them classes it as "Removed".
        Assert.Equal("Removed", (string)JObject.Parse(delta)["items"].Single(i => (string)i["name"] == "legacy")["category"]);

        await Call(d, "PATCH", $"/api/comparisons/{cid}/star", new { isStarred = true });
        // The note is sent with surrounding spaces and read back trimmed.
        await Call(d, "PATCH", $"/api/comparisons/{cid}/note", new { note = " checked " });
        var comparison = await Call(d, "GET", $"/api/comparisons/{cid}");
        Assert.True((bool)comparison["isStarred"]);
        Assert.Equal("checked", (string)comparison["note"]);
        await Call(d, "DELETE", $"/api/comparisons/{cid}");
        // A deleted comparison drops out of its project's list.
        Assert.DoesNotContain(await Call(d, "GET", $"/api/projects/{pid}/comparisons"), c => (int)c["id"] == cid);
    }

    [Fact]
    public async Task SampleProject_FromSampleDb_ComparesWithoutALicence()
    {
        // The backend starts with "inactive" in place of "active", which matches the test name's
        // claim that the sample runs without a licence.
        var d = Start(NewFolder(), "inactive");
        var sample = await Call(d, "POST", "/api/projects/sample");
        int pid = (int)sample["projectId"];
        Assert.True((bool)sample["isSample"]);
        // The sample project is created with 3 comparisons already stored. The compare below adds
        // a fourth, as the final count checks.
        Assert.Equal(3, (await Call(d, "GET", $"/api/projects/{pid}/comparisons")).Count());

        var started = await Call(d, "GET", $"/api/projects/{pid}/compare");
        // This route returns the task as a bare "jobId", which WaitTask turns into an href. The
        // comparison id is then read from the task's "resourceId".
        var task = await WaitTask(d, (string)started["jobId"]);
        Assert.True((bool)task["isComplete"]);
        var items = (JArray)(await Call(d, "GET", $"/api/comparisons/{(int)task["resourceId"]}/differences"))["items"];
        Assert.Contains(items, i => (string)i["n"] == "customer" && (string)i["s"] == "Only in X");
        Assert.Equal(4, (await Call(d, "GET", $"/api/projects/{pid}/comparisons")).Count());
    }
}
