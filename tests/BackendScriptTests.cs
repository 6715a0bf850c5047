/*
 * Drafts migration scripts for a comparison of schema app, deploys them to the Y database, and
 * creates a scripts folder from a connection's database. CompareApp builds a dispatcher, two
 * connections and a finished ad-hoc comparison; DifferenceId finds a table's difference id for
 * drafts limited to chosen objects; Deploy turns a draft into a deployment request with all of its
 * statements toward Y. The tests cover both directions, prewarming, picked statements, progress
 * reported for each statement, recompare after a deployment, and a failing deployment retried
 * after its target is mended.
 */
using System.Collections.Concurrent;
using DraraVia.Models;
using Newtonsoft.Json.Linq;
using WebApplication1.Stdio;
using Xunit;

namespace Tests;

// Draft scripts, deployments and scripts folders of the backend (009), on databases made here (XSql/YSql of
// BackendComparisonTests). Same class as BackendTests (its settings come from environment variables).
// A plain draft (all differences, no progress logging) is cached per (comparison id, direction) for the life of
// the process, and every test's comparison has id 1 in its new folder: so only the first test drafts plainly.
public partial class BackendTests
{
    /// <summary>
    /// yc is returned with the comparison because deployments target the Y connection.
    /// </summary>
    private static async Task<(StdioDispatcher d, int cid, int yc)> CompareApp(PgTestDatabase x, PgTestDatabase y)
    {
        var d = Start(NewFolder(), "active");
        int xc = await AddConnection(d, x.Name), yc = await AddConnection(d, y.Name);
        var started = await Call(d, "POST", "/api/comparisons", new
        {
            xConnectionId = xc, xDatabase = x.Name, xSchema = "app", yConnectionId = yc, yDatabase = y.Name, ySchema = "app",
        });
        Assert.True((bool)(await WaitTask(d, (string)started["taskHref"]))["isComplete"]);
        return (d, (int)started["comparisonResultId"], yc);
    }

    /// <summary>
    /// Differences are listed with short keys: n the name, t the type, i the id; Single throws
    /// unless exactly one table has that name.
    /// </summary>
    private static async Task<int> DifferenceId(StdioDispatcher d, int cid, string name) =>
        (int)((JArray)(await Call(d, "GET", $"/api/comparisons/{cid}/differences"))["items"])
            .Single(i => (string)i["n"] == name && (string)i["t"] == "Table")["i"];

    /// <summary>
    /// Every statement index of the draft is included and the target is always Y's connection.
    /// </summary>
    private static object Deploy(JToken draft, int cid, int yc) => new
    {
        includedChanges = draft["statements"].Select(s => (int)s["index"]).ToList(),
        connectionDetailsId = yc, draftId = (int)draft["draftId"], comparisonResultId = cid, direction = "DeployingToY",
    };

    [Fact]
    public async Task Scripts_DraftBothDirections_ChosenDifferences_ProgressLogging_Prewarm_Text()
    {
        using var x = new PgTestDatabase(XSql);
        using var y = new PgTestDatabase(YSql);
        var (d, cid, _) = await CompareApp(x, y);

        var toY = await Call(d, "POST", "/api/scripts/draft", new { comparisonResultId = cid, direction = "DeployingToY" });
        var text = (string)toY["scriptText"];
        Assert.Contains("ADD COLUMN email text", text);
        Assert.Contains("DROP TABLE app.legacy", text);
        Assert.Contains("CREATE VIEW app.names", text);
        // Deploying to Y, the source of the script is X.
        Assert.Equal(x.Name, (string)toY["metadata"]["sourceDatabase"]);

        // The prewarm only starts drafting; the draft call below for the same direction returns
        // what it built.
        var started = await Call(d, "POST", "/api/scripts/draft/prewarm", new { comparisonResultId = cid, direction = "DeployingToX" });
        Assert.True((bool)started["started"]);
        var toX = await Call(d, "POST", "/api/scripts/draft", new { comparisonResultId = cid, direction = "DeployingToX" });
        text = (string)toX["scriptText"];
        Assert.Contains("CREATE TABLE app.legacy", text);
        Assert.Contains("DROP COLUMN email", text);
        // Toward X, legacy is created instead of dropped.
        Assert.DoesNotContain("DROP TABLE app.legacy", text);
        // The prewarmed draft is the one served, again and again.
        Assert.Equal((int)toX["draftId"], (int)(await Call(d, "POST", "/api/scripts/draft", new { comparisonResultId = cid, direction = "DeployingToX" }))["draftId"]);

        int customer = await DifferenceId(d, cid, "customer");
        // Only customer's difference is drafted, and progress logging adds the RAISE NOTICE lines.
        var chosen = await Call(d, "POST", "/api/scripts/draft", new
        {
            comparisonResultId = cid, direction = "DeployingToY", includedDifferences = new[] { customer }, includeProgressLogging = true,
        });
        text = (string)chosen["scriptText"];
        Assert.Contains("ADD COLUMN email text", text);
        Assert.DoesNotContain("legacy", text);
        Assert.Contains("RAISE NOTICE '[>>] Migration complete", text);

        // The text of the chosen statements of a draft.
        var picked = toY["statements"].Where(s => ((string)s["text"]).Contains("ADD COLUMN email")).Select(s => (int)s["index"]).ToList();
        // This call returns the script as a plain string, not as an object.
        var pickedText = (string)await Call(d, "POST", "/api/scripts/text", new { draftId = (int)toY["draftId"], includedChanges = picked });
        Assert.Contains("ADD COLUMN email text", pickedText);
        Assert.DoesNotContain("legacy", pickedText);
    }

    [Fact]
    public async Task Deployments_DeployReportsEachStatement_RecompareIdentical_ListGetDelete()
    {
        using var x = new PgTestDatabase(XSql);
        using var y = new PgTestDatabase(YSql);
        var (d, cid, yc) = await CompareApp(x, y);
        // Progress logging makes this draft one that is not cached, and its RAISE NOTICE lines
        // give the notice checked below.
        var draft = await Call(d, "POST", "/api/scripts/draft", new { comparisonResultId = cid, direction = "DeployingToY", includeProgressLogging = true });
        var statements = draft["statements"].Select(s => (string)s["text"]).ToList();

        // A concurrent queue, since OnChanged can be raised by the deployment's work while the
        // test awaits the task.
        var reported = new ConcurrentQueue<string>();
        // OnChanged is static, so the finally block resets it and later tests are not observed.
        AppTask.OnChanged = t => { if (t.ResourceType == ResourceType.Deployment) reported.Enqueue(t.ProgressMessage); };
        JToken task;
        JObject started;
        try
        {
            started = (JObject)await Call(d, "POST", "/api/deployments", Deploy(draft, cid, yc));
            task = await WaitTask(d, (string)started["taskHref"]);
        }
        finally { AppTask.OnChanged = null; }
        Assert.True((bool)task["isComplete"], (string)task["errorMessage"]);
        // One progress update is counted per statement of the draft.
        Assert.Equal(statements.Count, (int)task["numProgressUpdates"]);
        Assert.All(statements, s => Assert.Contains(s, reported));
        // The last notice comes from the script's closing RAISE NOTICE.
        Assert.Contains("Migration complete", (string)task["lastNoticeMessage"]);
        int id = (int)task["resourceId"];

        var deployment = await Call(d, "GET", $"/api/deployments/{id}");
        Assert.True((bool)deployment["deployment"]["executedSuccessfully"]);
        Assert.Equal(y.Name, (string)deployment["deployment"]["databaseName"]);
        Assert.Equal(cid, (int)deployment["comparisonBefore"]["id"]);

        // Recompare answers with the task id in "message" and the new comparison's id, which the
        // deployment then links as comparisonAfter.
        var again = await Call(d, "GET", $"/api/deployments/{id}/recompare");
        Assert.True((bool)(await WaitTask(d, (string)again["message"]))["isComplete"]);
        int after = (int)again["comparisonId"];
        Assert.Equal("Identical", (string)(await Call(d, "GET", $"/api/comparisons/{after}"))["status"]);
        Assert.Equal(after, (int)(await Call(d, "GET", $"/api/deployments/{id}"))["comparisonAfter"]["id"]);

        Assert.Contains(await Call(d, "GET", "/api/deployments"), l => (int)l["id"] == id);
        await Call(d, "DELETE", $"/api/deployments/{id}");
        Assert.DoesNotContain(await Call(d, "GET", "/api/deployments"), l => (int)l["id"] == id);
        Assert.Equal(JTokenType.Null, (await Call(d, "GET", $"/api/deployments/{id}")).Type);
    }

    [Fact]
    public async Task Deployments_AFailingScriptKeepsItsError_RetryAfterMendingTheTarget()
    {
        using var x = new PgTestDatabase(XSql);
        // This row leaves the second column of customer NULL, which makes the drafted customer
        // change fail with a "contains null values" error.
        using var y = new PgTestDatabase(YSql + " INSERT INTO app.customer VALUES (1, NULL);");
        var (d, cid, yc) = await CompareApp(x, y);
        var draft = await Call(d, "POST", "/api/scripts/draft", new
        {
            comparisonResultId = cid, direction = "DeployingToY", includedDifferences = new[] { await DifferenceId(d, cid, "customer") },
        });

        var started = await Call(d, "POST", "/api/deployments", Deploy(draft, cid, yc));
        var task = await WaitTask(d, (string)started["taskHref"]);
        // The failed task still carries the id of the stored deployment.
        Assert.False((bool)task["isComplete"]);
        Assert.Contains("contains null values", (string)task["errorMessage"]);
        int id = (int)task["resourceId"];
        var deployment = (await Call(d, "GET", $"/api/deployments/{id}"))["deployment"];
        Assert.False((bool)deployment["executedSuccessfully"]);
        Assert.Equal((string)task["errorMessage"], (string)deployment["errorMessage"]);
        Assert.Equal(y.Name, (string)deployment["databaseName"]);

        y.Execute("UPDATE app.customer SET name = 'mended'");
        // The retry reruns the same deployment id with the same script.
        started = await Call(d, "PUT", $"/api/deployments/{id}/retry");
        task = await WaitTask(d, (string)started["taskHref"]);
        Assert.True((bool)task["isComplete"], (string)task["errorMessage"]);
        deployment = (await Call(d, "GET", $"/api/deployments/{id}"))["deployment"];
        Assert.True((bool)deployment["executedSuccessfully"]);
        // A successful retry clears the stored error to null.
        Assert.Equal(JTokenType.Null, deployment["errorMessage"].Type);
        using var target = y.Open();
        // The email column exists only if the retried script ran through.
        using var count = new Npgsql.NpgsqlCommand("SELECT count(*) FROM information_schema.columns WHERE table_name = 'customer' AND column_name = 'email'", target);
        // count(*) returns a bigint, read here as long.
        Assert.Equal(1L, (long)count.ExecuteScalar()!);
    }

    [Fact]
    public async Task ScriptsFolder_CreateForAConnectionsDatabase_AndReadItBack()
    {
        using var x = new PgTestDatabase(XSql);
        var d = Start(NewFolder(), "active");
        int xc = await AddConnection(d, x.Name);
        var directory = Path.Combine(NewFolder(), "scripts");

        var started = await Call(d, "POST", $"/api/connections/{xc}/createScriptsFolder", new { directory });
        var task = await WaitTask(d, (string)started["taskHref"]);
        // On failure the first progress message is shown as the assertion message.
        Assert.True((bool)task["isComplete"], (string)task["progressMessages"][0]);
        var folder = (string)(await Call(d, "GET", $"/api/scriptsfolder/{(int)task["resourceId"]}"))["path"];
        Assert.Equal(Path.Combine(directory, x.Name), folder);   // a folder per database
        var files = Directory.GetFiles(folder, "*.sql", SearchOption.AllDirectories);
        // The customer table's script file holds the email column as X defines it.
        Assert.Contains(files, f => Path.GetFileName(f).Contains("customer") && File.ReadAllText(f).Contains("email text"));
    }
}
