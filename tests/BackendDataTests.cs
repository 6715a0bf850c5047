/*
 * End-to-end tests of data projects, data comparisons and data scripts. They run the backend's
 * StdioDispatcher as StdioHost builds it, against two PostgreSQL databases that share the shop
 * schema but differ in rows. Start sets the environment variables for the data folder and licence,
 * builds and migrates the service provider, and clears the variables again. Call forwards one
 * request and requires that it produced no error. CreateProject saves a connection and a project
 * with optional table configs. Compare runs the project while capturing the events written to
 * Console.Out, then waits for the task. The last test skips the dispatcher and drives the snapshot
 * and data comparison services directly.
 */
using DraraVia.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Npgsql;
using WebApplication1.Stdio;
using Xunit;

namespace Tests;

// The backend's data projects, data comparisons and data scripts (009) through StdioDispatcher as StdioHost
// builds it. Settings come from environment variables and events go to Console.Out, so these run alone ("pgc").
[Collection("pgc")]
public partial class BackendDataTests
{
    /// <summary>
    /// Both sides get this same schema, so every difference found by these tests comes from the row
    /// data (plus X's extra shop.gone table).
    /// </summary>
    private const string Schema = @"
CREATE SCHEMA shop;
CREATE TABLE shop.item (id integer PRIMARY KEY, name text, price numeric(10,2));
CREATE TABLE shop.tag (code text PRIMARY KEY, label text);
";
    /// <summary>
    /// X holds item ids 1 to 4 and tags a and b, both labelled x. X also has the table gone, which
    /// Y lacks.
    /// </summary>
    private const string XRows = @"
CREATE TABLE shop.gone (id integer PRIMARY KEY);
INSERT INTO shop.item VALUES (1, 'one', 1), (2, 'two', 2), (3, 'th''ree', 3), (4, 'it''s', 4);
INSERT INTO shop.tag VALUES ('a', 'x'), ('b', 'x');";
    /// <summary>
    /// Against X's item rows: id 1 is only in X, id 5 only in Y, id 3 differs in name and price,
    /// and ids 2 and 4 are identical. That gives 1/1/1 different plus 2 identical. For tags, a is
    /// identical, b's label differs and c is only in Y.
    /// </summary>
    private const string YRows = @"
INSERT INTO shop.item VALUES (2, 'two', 2), (3, 'three', 3.5), (4, 'it''s', 4), (5, 'five', 5);
INSERT INTO shop.tag VALUES ('a', 'x'), ('b', 'y'), ('c', 'x');";

    private static StdioDispatcher Start()
    {
        // Every call gets a fresh temporary data folder, so each test starts with an empty store.
        Environment.SetEnvironmentVariable("PGCOMPARE_DATA_FOLDER", Directory.CreateTempSubdirectory("pgc_backend_data_").FullName);
        Environment.SetEnvironmentVariable("PGCOMPARE_TEST_LICENCE", "active");
        // The variables are set only while the provider is built and migrated. The finally block
        // clears them even when building throws.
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

    private static async Task<JToken> Call(StdioDispatcher d, string method, string path, object body = null)
    {
        // DispatchAsync takes the query apart from the path (HandleLine splits it off a stdin line).
        var parts = path.Split('?');
        // The query string is split on "&" and then "=", with no URL decoding, so every pair must
        // hold an "=". For example, "?pageSize=2&pageNum=2" gives ("pageSize", "2") and
        // ("pageNum", "2").
        var query = parts.Length > 1 ? parts[1].Split('&').Select(p => p.Split('=')).Select(p => KeyValuePair.Create(p[0], p[1])) : [];
        var (result, error) = await d.DispatchAsync(method, parts[0], query, body == null ? null : JToken.FromObject(body));
        Assert.Null(error);
        return JToken.Parse(result);
    }

    // A saved connection to the test server and a data project comparing schema shop of x with y.
    private static async Task<int> CreateProject(StdioDispatcher d, PgTestDatabase x, PgTestDatabase y, object tableConfigs = null)
    {
        // The saved connection uses the server's own database name. The project then chooses x and
        // y by name, so a single connection id serves both sides.
        var server = new NpgsqlConnectionStringBuilder(PgTestDatabase.ServerConnectionString);
        var connection = await Call(d, "POST", "/api/connections", new
        {
            name = "local", host = server.Host, port = server.Port.ToString(), username = server.Username,
            password = server.Password, database = server.Database,
        });
        var project = await Call(d, "POST", "/api/dataprojects", new
        {
            name = "shop data", xConnectionId = (int)connection["id"], yConnectionId = (int)connection["id"],
            xDatabaseToCompare = x.Name, yDatabaseToCompare = y.Name, xSchemaToCompare = "shop", ySchemaToCompare = "shop",
        });
        int id = (int)project["dataProjectId"];
        // Table configs are keyed "schema.table" and applied in a separate PATCH after the project
        // exists.
        if (tableConfigs != null)
            await Call(d, "PATCH", $"/api/dataprojects/{id}/tableConfigs", tableConfigs);
        return id;
    }

    // Compares the project and waits for its task; returns the data comparison id and the events written meanwhile.
    private static async Task<(int Id, string Events)> Compare(StdioDispatcher d, int projectId)
    {
        // Console.Out is swapped for a synchronized writer so that events written from other
        // threads during the task are collected safely. The finally block restores the old writer
        // even when an assertion fails.
        var oldOut = Console.Out;
        var events = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(events));
        try
        {
            var href = (string)(await Call(d, "POST", $"/api/dataprojects/{projectId}/compare"))["taskHref"];
            JToken task;
            // Polls every 100 ms for up to 60 seconds. On timeout the task is still running, so
            // the isComplete assertion fails and shows its errorMessage.
            var until = DateTime.UtcNow.AddSeconds(60);
            do
            {
                await Task.Delay(100);
                task = await Call(d, "GET", href);
            } while ((bool)task["isRunning"] && DateTime.UtcNow < until);
            Assert.True((bool)task["isComplete"], (string)task["errorMessage"]);
            return ((int)task["resourceId"], events.ToString());
        }
        finally
        {
            Console.SetOut(oldOut);
        }
    }

    private static JToken Table(JToken differences, string name) =>
        Assert.Single(differences["differences"], t => (string)t["name"] == name);

    [Fact]
    public async Task DataProjects_CrudTableConfigsCsvColumnsDraftAndComparisons()
    {
        using var x = new PgTestDatabase(Schema + XRows);
        using var y = new PgTestDatabase(Schema + YRows);
        var d = Start();
        int id = await CreateProject(d, x, y);

        Assert.Contains(await Call(d, "GET", "/api/dataprojects"), p => (int)p["dataProjectId"] == id);
        var project = await Call(d, "GET", $"/api/dataprojects/{id}");
        Assert.Equal("local", (string)project["xConnectionName"]);
        project["description"] = "rows of the shop";
        // The fetched project is edited and sent back whole. A maxParallelConnections of 0 comes
        // back as 1, as asserted below.
        project["maxParallelConnections"] = 0;
        var updated = await Call(d, "PUT", $"/api/dataprojects/{id}", project);
        Assert.Equal("rows of the shop", (string)updated["description"]);
        Assert.Equal(1, (int)updated["maxParallelConnections"]);

        await Call(d, "PATCH", $"/api/dataprojects/{id}/tableConfigs",
            new Dictionary<string, object> { ["shop.tag"] = new { xKeyColumns = new[] { "label" }, yKeyColumns = new[] { "label" }, ignoreIdenticalRows = false } });
        var configs = JObject.Parse((string)(await Call(d, "GET", $"/api/dataprojects/{id}"))["serializedTableConfigs"]);
        Assert.Equal("label", (string)configs["shop.tag"]["XKeyColumns"][0]);

        var csv = Path.Combine(Path.GetTempPath(), "pgc_backend_data_" + Guid.NewGuid().ToString("N") + ".csv");
        // The file has a header row and uses ";" as its delimiter, so the column names come from
        // the first line.
        File.WriteAllText(csv, "code;label\na;x\n");
        try
        {
            var columns = await Call(d, "POST", "/api/dataprojects/csv/columns", new { filePath = csv, delimiter = ";", hasHeader = true });
            Assert.Equal(new[] { "code", "label" }, columns.Select(c => (string)c["columnName"]));
        }
        finally { File.Delete(csv); }

        // The draft pairs the tables of both sides (shop.gone is only in x), keyed by the table config or the primary key.
        var draft = await Call(d, "GET", $"/api/dataprojects/{id}/draft");
        // Pairs are keyed by X's table name. The defaults pair item by its primary key id; tag is
        // paired by label and keeps identical rows, as its config set.
        var pairs = draft["degrees"].ToDictionary(p => (string)p["xObject"]["name"]);
        Assert.Equal(new[] { "item", "tag" }, pairs.Keys.Order());
        Assert.Equal("id", (string)pairs["item"]["xSortColumns"][0]["name"]);
        Assert.Equal("label", (string)pairs["tag"]["ySortColumns"][0]["name"]);
        Assert.False((bool)pairs["tag"]["ignoreIdenticalRows"]);

        // No comparison has run yet for this project.
        Assert.Empty(await Call(d, "GET", $"/api/dataprojects/{id}/comparisons"));
        await Call(d, "DELETE", $"/api/dataprojects/{id}");
        Assert.Equal(JTokenType.Null, (await Call(d, "GET", $"/api/dataprojects/{id}")).Type);
    }

    [Fact]
    public async Task CompareADataProject_TwoLiveDatabases_AndATableAgainstACsvFile()
    {
        using var x = new PgTestDatabase(Schema + XRows);
        using var y = new PgTestDatabase(Schema + YRows);
        var d = Start();
        var csv = Path.Combine(Path.GetTempPath(), "pgc_backend_data_" + Guid.NewGuid().ToString("N") + ".csv");
        // The CSV rows equal Y's shop.tag rows, and the config uses this file as X's side of
        // shop.tag, keyed on code. So all 3 rows compare identical even though the x database
        // differs.
        File.WriteAllText(csv, "code;label\na;x\nb;y\nc;x\n");
        try
        {
            int projectId = await CreateProject(d, x, y,
                new Dictionary<string, object> { ["shop.tag"] = new { xKeyColumns = new[] { "code" }, yKeyColumns = new[] { "code" }, xCsvFilePath = csv, xCsvDelimiter = ";" } });
            var (id, events) = await Compare(d, projectId);

            var comparison = await Call(d, "GET", $"/api/datacomparisons/{id}");
            Assert.Equal("Different", (string)comparison["status"]);
            Assert.False((bool)comparison["inProgress"]);
            // The captured events must include the done event in exactly this JSON form, carrying
            // the result id and the final status.
            Assert.Contains("\"event\":\"dataComparison:tableState\"", events);
            Assert.Contains($"\"event\":\"dataComparison:done\",\"payload\":{{\"resultId\":{id},\"status\":\"Different\"}}", events);
            Assert.Single(await Call(d, "GET", $"/api/dataprojects/{projectId}/comparisons"));

            // The route returns the tables whose id is above the given number. Here 0 returns both
            // tables, and the next test gets none after the larger id.
            var tables = await Call(d, "GET", $"/api/datacomparisons/{id}/objectDifferences/0");
            var item = Table(tables, "item");
            // Traced from the rows: id 1 is only in X, id 5 only in Y and id 3 differs, giving (1,
            // 1, 1).
            Assert.Equal((1, 1, 1), ((int)item["statistics"]["onlyInX"], (int)item["statistics"]["onlyInY"], (int)item["statistics"]["different"]));
            // The csv file holds the rows of y's shop.tag.
            var tag = Table(tables, "tag");
            Assert.Equal("Identical", (string)tag["status"]);
            Assert.Equal(3, (int)tag["statistics"]["identical"]);
        }
        finally { File.Delete(csv); }
    }

    [Fact]
    public async Task DataComparisons_ReadRowPagesStatisticsStarNoteDelete()
    {
        using var x = new PgTestDatabase(Schema + XRows);
        using var y = new PgTestDatabase(Schema + YRows);
        var d = Start();
        int projectId = await CreateProject(d, x, y,
            new Dictionary<string, object> { ["shop.item"] = new { xKeyColumns = new[] { "id" }, yKeyColumns = new[] { "id" }, ignoreIdenticalRows = false } });
        var (id, _) = await Compare(d, projectId);

        var all = await Call(d, "GET", $"/api/datacomparisons/{id}/differences");
        Assert.Equal(new[] { "item", "tag" }, all["differences"].Select(t => (string)t["name"]).Order());
        int item = (int)Table(all, "item")["id"];
        int tag = (int)Table(all, "tag")["id"];
        Assert.Empty((await Call(d, "GET", $"/api/datacomparisons/{id}/objectDifferences/{Math.Max(item, tag)}"))["differences"]);

        var page = await Call(d, "GET", $"/api/datacomparisons/{id}/differences/{item}/all?pageSize=2");
        // Page numbers count from zero: 5 rows at 2 a page make pages of 2, 2 and 1 rows, so
        // pageNum=2 is the last page with one row.
        Assert.Equal(3, (int)page["pageCount"]);   // 5 rows, 2 a page
        Assert.Equal(new[] { "id", "name", "price" }, page["columns"].Select(c => (string)c["xColumn"]["name"]));
        Assert.Equal(2, page["rows"].Count());
        var rows = (await Call(d, "GET", $"/api/datacomparisons/{id}/differences/{item}/all?pageSize=2&pageNum=2"))["rows"];
        Assert.Single(rows);

        // Reads the key column of the single row of that kind. A row missing from X has a null
        // xValue, so its key is read from yValue.
        async Task<long> Key(string kind)
        {
            var col = Assert.Single((await Call(d, "GET", $"/api/datacomparisons/{id}/differences/{item}/{kind}"))["rows"])["cols"][0];
            return (long)(col["xValue"].Type == JTokenType.Null ? col["yValue"] : col["xValue"]);
        }
        // "new" yields id 1, which exists only in X, and "deleted" yields id 5, which exists only
        // in Y.
        Assert.Equal(1L, await Key("new"));
        Assert.Equal(5L, await Key("deleted"));
        Assert.Equal(3L, await Key("different"));
        Assert.Equal(2, (await Call(d, "GET", $"/api/datacomparisons/{id}/differences/{item}/identical"))["rows"].Count());
        // Identical rows of shop.tag are not kept (ignoreIdenticalRows by default).
        Assert.Empty((await Call(d, "GET", $"/api/datacomparisons/{id}/differences/{tag}/identical"))["rows"]);

        var statistics = await Call(d, "GET", $"/api/datacomparisons/{id}/statistics");
        Assert.Equal(2, (int)statistics["totalTables"]);
        // Both tables are Different, so one status entry carries a count of 2.
        Assert.Equal(2, (int)Assert.Single(statistics["statusCounts"])["count"]);

        var file = Path.Combine(Path.GetTempPath(), "pgc_backend_data_" + Guid.NewGuid().ToString("N") + ".csv");
        try
        {
            await Call(d, "POST", $"/api/datacomparisons/{id}/export", new { filename = file, format = "csv" });
            // The export must hold a line for item id 1, the row only in X.
            Assert.Contains("item,shop,Only in X,id,1,,Only in X", File.ReadAllLines(file));
        }
        finally { File.Delete(file); }

        await Call(d, "PATCH", $"/api/datacomparisons/{id}/star", new { isStarred = true });
        // As with the project, the note comes back trimmed of its surrounding spaces.
        await Call(d, "PATCH", $"/api/datacomparisons/{id}/note", new { note = "  before the release " });
        var comparison = await Call(d, "GET", $"/api/datacomparisons/{id}");
        Assert.True((bool)comparison["isStarred"]);
        Assert.Equal("before the release", (string)comparison["note"]);

        await Call(d, "DELETE", $"/api/datacomparisons/{id}");
        Assert.Equal(JTokenType.Null, (await Call(d, "GET", $"/api/datacomparisons/{id}")).Type);
    }

    [Theory]
    [InlineData("Forward")]
    [InlineData("Reverse")]
    public async Task DataScripts_DraftEachDirection_RunOnTheTarget_CompareAgainIsIdentical(string direction)
    {
        using var x = new PgTestDatabase(Schema + XRows);
        using var y = new PgTestDatabase(Schema + YRows);
        var d = Start();
        int projectId = await CreateProject(d, x, y);
        var (id, _) = await Compare(d, projectId);

        var draft = await Call(d, "POST", "/api/datascripts/draft", new
        {
            dataComparisonResultId = id, direction, includeInserts = true, includeUpdates = true, includeDeletes = true,
        });
        // The text route returns the draft's script as a bare JSON string.
        var script = (string)await Call(d, "POST", "/api/datascripts/text", new { draftId = (int)draft["draftId"] });
        Assert.StartsWith("BEGIN;", script);
        // Item 3's name differs on the two sides ("th'ree" against "three"), so every direction
        // yields an UPDATE of name.
        Assert.Contains("UPDATE \"shop\".\"item\" SET \"name\" = '", script);
        Assert.Equal(2, draft["errorTables"].Count());   // a summary per table

        // Only the kinds chosen: inserts alone.
        var inserts = await Call(d, "POST", "/api/datascripts/draft", new { dataComparisonResultId = id, direction, includeInserts = true });
        var insertsText = (string)await Call(d, "POST", "/api/datascripts/text", new { draftId = (int)inserts["draftId"] });
        // Splitting on n occurrences gives n + 1 pieces. Forward inserts into y the rows only in x
        // (item 1): 1 insert. Reverse inserts into x the rows only in y (item 5 and tag c): 2
        // inserts.
        Assert.Equal(direction == "Forward" ? 1 : 2, insertsText.Split("INSERT INTO").Length - 1);   // item 1; item 5 and tag c
        Assert.DoesNotContain("UPDATE", insertsText);
        Assert.DoesNotContain("DELETE", insertsText);

        // A forward script runs on y and a reverse one on x. The only connection saved by
        // CreateProject is reused with the target's database name.
        var target = direction == "Forward" ? y : x;
        int connectionId = (int)(await Call(d, "GET", "/api/connections"))[0]["id"];
        var run = await Call(d, "POST", "/api/datascripts/run", new { draftId = (int)draft["draftId"], connectionId, databaseName = target.Name });
        Assert.True((bool)run["success"], (string)run["error"]);

        // With inserts, updates and deletes all applied, both paired tables now match, so a fresh
        // comparison is Identical.
        var (again, _) = await Compare(d, projectId);
        Assert.Equal("Identical", (string)(await Call(d, "GET", $"/api/datacomparisons/{again}"))["status"]);
    }

    [Fact]
    public async Task CompareADataProject_WhoseConnectionIsGone_FailsTheTaskAndTheComparison()
    {
        using var x = new PgTestDatabase(Schema);
        var d = Start();
        int projectId = await CreateProject(d, x, x);
        // The project's only connection is deleted, leaving both sides without one.
        await Call(d, "DELETE", $"/api/connections/{(int)(await Call(d, "GET", "/api/connections"))[0]["id"]}");

        var href = (string)(await Call(d, "POST", $"/api/dataprojects/{projectId}/compare"))["taskHref"];
        JToken task;
        // Polls every 50 ms with no time limit until the task stops running.
        do { await Task.Delay(50); task = await Call(d, "GET", href); } while ((bool)task["isRunning"]);
        Assert.False((bool)task["isComplete"]);
        Assert.Equal("Source connection is not configured or has been deleted.", (string)task["errorMessage"]);
        // Even a failed task reports the comparison it created, which is stored as Failed and no
        // longer in progress.
        var comparison = await Call(d, "GET", $"/api/datacomparisons/{(int)task["resourceId"]}");
        Assert.Equal("Failed", (string)comparison["status"]);
        Assert.False((bool)comparison["inProgress"]);
    }

    [Fact]
    public void PgDataComparisonCreator_SequentialAndParallel_HonourThePerTableIgnoreFilters()
    {
        using var x = new PgTestDatabase(Schema + XRows);
        using var y = new PgTestDatabase(Schema + YRows);
        var server = new NpgsqlConnectionStringBuilder(PgTestDatabase.ServerConnectionString);
        var details = new ConnectionDetails { Name = "local", Host = server.Host, Port = server.Port.ToString(), Username = server.Username, Password = server.Password };
        var snapshotter = new DraraVia.Services.PgSnapshotter();
        // Both sides are snapshotted with the default snapshot options of a new DataProject.
        var options = new DataProject().GetSnapshotOptions();
        var creator = new DraraVia.Services.PgDataComparisonCreator();
        // Each run repeats with one and with two parallel connections, and both must give the same
        // rows.
        foreach (var parallel in new[] { 1, 2 })
        {
            var comparables = creator.GetDraftComparisonOptions(
                    snapshotter.TakeSnapshotForDataComparison(details, options, x.Name),
                    snapshotter.TakeSnapshotForDataComparison(details, options, y.Name), "shop", "shop")
                .Select((pair, i) =>
                {
                    // Each table pair is keyed on its own primary key columns. New rows are
                    // ignored for every table, and item also ignores deleted and identical rows.
                    var xTable = (DatabaseObjects.ITable)pair.CreateX();
                    var yTable = (DatabaseObjects.ITable)pair.CreateY();
                    List<DatabaseObjects.ColumnName> Key(DatabaseObjects.ITable t) =>
                        t.PrimaryKeyConstraint.Columns.Select(c => new DatabaseObjects.ColumnName { SchemaName = c.SchemaName, Name = c.Name }).ToList();
                    return new DataCompare.DataComparable
                    {
                        Id = i, XObject = xTable, YObject = yTable, XSortColumns = Key(xTable), YSortColumns = Key(yTable),
                        IgnoreNewRows = true, IgnoreDeletedRows = pair.XName == "item", IgnoreIdenticalRows = pair.XName == "item",
                    };
                }).ToList();
            var rows = new List<(string Table, string Status)>();
            creator.CreateDataComparison(comparables, details.ToConnectionString(x.Name), details.ToConnectionString(y.Name),
                _ => { }, _ => { }, (r, c) => rows.Add((c.Name, r.DataDiffStatus.DisplayName)), maxParallelConnections: parallel);

            // Traced from the rows: item's new id 1, deleted id 5 and identical ids 2 and 4 are
            // all ignored, so only id 3, "Different", remains.
            Assert.Equal(new[] { ("item", "Different") }, rows.Where(r => r.Table == "item"));
            // tag keeps its rows: b differs, a is identical and c is only in Y. The ordinal
            // ordering puts them as listed.
            Assert.Equal(new[] { ("tag", "Different"), ("tag", "Identical"), ("tag", "Only in Y") }, rows.Where(r => r.Table == "tag").Order());
        }
    }
}
