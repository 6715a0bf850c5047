/*
 * Tests the pipeline endpoints by sending requests through a StdioDispatcher and checking the JSON
 * that comes back. Each test starts a dispatcher on a new folder and builds a pipeline from
 * anonymous stage bodies made by Stage. It then drives the pipeline with Call requests. The first
 * test covers authoring only, against a connection that is stored but never opened. The second
 * runs a three-stage pipeline over PostgreSQL test databases, writes run reports, reruns one step
 * and then lists and deletes runs. A run POST returns its ids before the comparisons finish, so
 * WaitRun polls until the run's status leaves InProgress.
 */
using Newtonsoft.Json.Linq;
using WebApplication1.Stdio;
using Xunit;

namespace Tests;

// Pipelines of the backend (009): authoring, runs over databases made here, run reports. Same class as BackendTests
// (its settings come from environment variables, so these run one at a time).
public partial class BackendTests
{
    /// <summary>
    /// Builds one stage's request body with the property names the pipeline endpoints read. Every
    /// stage is fixed to schema "app", which is where the second test puts prod's extra table, so
    /// that table falls inside what the stages compare.
    /// </summary>
    private static object Stage(int connectionId, string label, string database) =>
        new { connectionDetailsId = connectionId, label, databaseName = database, schemaName = "app" };

    /// <summary>
    /// Returns the stage labels in the order the response lists them, so asserting on this sequence
    /// checks the stage order as well as the set of stages.
    /// </summary>
    private static IEnumerable<string> Labels(JToken stages) => stages.Select(s => (string)s["label"]);

    // Polls a run until its comparisons have all ended (the last one to end sets its status).
    private static async Task<JToken> WaitRun(StdioDispatcher d, int runId)
    {
        // There are at most 600 polls, 100 ms apart, so a run gets about a minute plus request
        // time before the TimeoutException naming its id.
        for (var i = 0; i < 600; i++)
        {
            var run = await Call(d, "GET", $"/api/pipelineruns/{runId}");
            // Any status other than InProgress counts as ended, whether it is Identical,
            // Different, Error or Partial, and the run JSON is returned as it stands.
            if ((string)run["status"] != "InProgress") return run;
            await Task.Delay(100);
        }
        throw new TimeoutException("run " + runId);
    }

    [Fact]
    public async Task Pipelines_CreateGetUpdateDuplicate_Stages_Delete()
    {
        var d = Start(NewFolder(), "active");
        int c = await AddConnection(d, "postgres");   // stored only: nothing here connects

        // The two stages share one connection and differ only in their label and database name.
        var created = await Call(d, "POST", "/api/pipelines", new
        {
            name = "release", stages = new[] { Stage(c, "dev", "a"), Stage(c, "test", "b") },
        });
        int pid = (int)created["pipelineId"];
        Assert.Contains(await Call(d, "GET", "/api/pipelines"), p => (int)p["pipelineId"] == pid);
        // The single-pipeline GET returns its stages in stage order, here the order in which they
        // were sent.
        Assert.Equal(["dev", "test"], Labels((await Call(d, "GET", $"/api/pipelines/{pid}"))["stages"]));

        // An update is the whole pipeline: its stages are replaced by the ones sent.
        await Call(d, "PUT", $"/api/pipelines/{pid}", new
        {
            name = "renamed", ignoreOwner = true, stages = new[] { Stage(c, "dev", "a"), Stage(c, "test", "b") },
        });
        // The PUT sent the same two stages, so only the name and the ignoreOwner flag change. The
        // labels confirm that replacing the stages with identical ones keeps them.
        var got = await Call(d, "GET", $"/api/pipelines/{pid}");
        Assert.Equal("renamed", (string)got["name"]);
        Assert.True((bool)got["ignoreOwner"]);
        Assert.Equal(["dev", "test"], Labels(got["stages"]));
        // Sent without stages, it keeps them.
        await Call(d, "PUT", $"/api/pipelines/{pid}", new { name = "renamed" });
        Assert.Equal(["dev", "test"], Labels((await Call(d, "GET", $"/api/pipelines/{pid}"))["stages"]));

        // A stage goes last; reordering and canvas positions are kept.
        var stages = (await Call(d, "POST", $"/api/pipelines/{pid}/stages", Stage(c, "prod", "c")))["stages"];
        // The added stage is appended after the existing ones, and the POST answers with the whole
        // stage list.
        Assert.Equal(["dev", "test", "prod"], Labels(stages));
        // The ids are taken while the order is still dev, test, prod, so ids[0] is dev, ids[1] is
        // test and ids[2] is prod.
        var ids = stages.Select(s => (int)s["pipelineStageId"]).ToArray();
        // The PATCH body is the complete list of stage ids in their new order: prod, dev, test.
        await Call(d, "PATCH", $"/api/pipelines/{pid}/stages", new[] { ids[2], ids[0], ids[1] });
        // The position patch names a stage by its id and sets only dev's canvas position.
        await Call(d, "PATCH", $"/api/pipelines/{pid}/stage-positions", new[] { new { pipelineStageId = ids[0], canvasX = 10.5, canvasY = 20.0 } });
        got = await Call(d, "GET", $"/api/pipelines/{pid}");
        Assert.Equal(["prod", "dev", "test"], Labels(got["stages"]));
        // After the reorder, index 1 holds dev (ids[0]). Reading 10.5 there shows that the
        // position followed the stage id and not its former place in the list.
        Assert.Equal(10.5, (double)got["stages"][1]["canvasX"]);

        // The duplicate request has no body. The copy is named "Copy of " plus the current name
        // and receives the reordered stages.
        var copy = await Call(d, "POST", $"/api/pipelines/{pid}/duplicate");
        int copyId = (int)copy["pipelineId"];
        Assert.Equal("Copy of renamed", (string)copy["name"]);
        Assert.Equal(["prod", "dev", "test"], Labels((await Call(d, "GET", $"/api/pipelines/{copyId}"))["stages"]));

        // A stage goes; a pipeline keeps at least two.
        Assert.Equal(["prod", "test"], Labels((await Call(d, "DELETE", $"/api/pipelines/{pid}/stages/{ids[0]}"))["stages"]));
        // Dev is already gone, so removing test would leave only prod. The dispatcher refuses and
        // throws InvalidOperationException. DispatchAsync is called directly so that the exception
        // itself can be caught and its message checked.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => d.DispatchAsync("DELETE", $"/api/pipelines/{pid}/stages/{ids[1]}", [], null));
        Assert.Equal("A pipeline needs at least 2 stages", error.Message);

        // Deleting the original pipeline must leave its duplicate intact.
        await Call(d, "DELETE", $"/api/pipelines/{pid}");
        // A GET for a deleted pipeline answers with a JSON null rather than failing.
        Assert.Equal(JTokenType.Null, (await Call(d, "GET", $"/api/pipelines/{pid}")).Type);
        // The copy still has the three stages it had when it was made, not the two left on the
        // original.
        Assert.Equal(3, (await Call(d, "GET", $"/api/pipelines/{copyId}"))["stages"].Count());
    }

    [Fact]
    public async Task Pipelines_RunThreeDatabases_RunAStep_Reports_Runs_AndAGoneDatabase()
    {
        using var dev = new PgTestDatabase(XSql);
        using var test = new PgTestDatabase(XSql);
        // Prod is the only database that differs: it has one extra table in schema app.
        using var prod = new PgTestDatabase(XSql + " CREATE TABLE app.extra (id int);");
        var d = Start(NewFolder(), "active");
        // Each stage gets its own stored connection, named after its database.
        var created = await Call(d, "POST", "/api/pipelines", new
        {
            name = "release",
            stages = new[]
            {
                Stage(await AddConnection(d, dev.Name), "dev", dev.Name), Stage(await AddConnection(d, test.Name), "test", test.Name),
                Stage(await AddConnection(d, prod.Name), "prod", prod.Name),
            },
        });
        int pid = (int)created["pipelineId"];

        // Three stages without edges: a chain of two comparisons.
        var started = await Call(d, "POST", $"/api/pipelines/{pid}/run");
        int runId = (int)started["pipelineRunId"];
        // The response holds one job id per comparison started, so two ids for the three stages.
        Assert.Equal(2, started["jobIds"].Count());
        var run = await WaitRun(d, runId);
        // The run as a whole is Different because one of its steps differs, even though step 0 is
        // Identical.
        Assert.Equal("Different", (string)run["status"]);
        var steps = run["steps"];
        Assert.Equal(["dev", "test", "Identical"], new[] { (string)steps[0]["xLabel"], (string)steps[0]["yLabel"], (string)steps[0]["status"] });
        Assert.Equal(["test", "prod", "Different"], new[] { (string)steps[1]["xLabel"], (string)steps[1]["yLabel"], (string)steps[1]["status"] });
        // The single difference in test-to-prod is prod's app.extra table.
        Assert.Equal(1, (int)steps[1]["numDifferent"]);

        // The run's report, in each format, lists prod's extra table ("Only in Y").
        var folder = NewFolder();
        // This local function names each report file after its format, for example run.html and
        // run.csv, all in one fresh folder.
        string Report(string format) => Path.Combine(folder, "run." + format);
        foreach (var format in new[] { "html", "csv", "json", "md" })
            await Call(d, "POST", $"/api/pipelineruns/{runId}/report", new { filename = Report(format), format });
        // Dropped is the status the report gives an object that exists only on the Y side of a
        // step. It appears both in the cell text and in the s-Dropped class.
        Assert.Contains("app.extra</td><td>Table</td><td class=\"s-Dropped\">Dropped", File.ReadAllText(Report("html")));
        // The CSV numbers steps from 1, so "Step 2" is steps[1] in the run JSON, the test-to-prod
        // comparison.
        Assert.Contains("Step 2,test,prod,Table,app.extra,Dropped", File.ReadAllText(Report("csv")));
        var json = JObject.Parse(File.ReadAllText(Report("json")));
        // Single checks that step 2 has exactly one difference.
        Assert.Equal("Dropped", (string)json["steps"][1]["differences"].Single()["status"]);
        Assert.Contains("| app.extra | Table | Dropped |", File.ReadAllText(Report("md")));

        // One step again, after prod lost its extra table: the same run, now identical.
        prod.Execute("DROP TABLE app.extra");
        // The step number in the URL is zero-based like the steps array, so 1 reruns test-to-prod.
        var step = await Call(d, "POST", $"/api/pipelines/{pid}/run/step/1");
        // A single-step run is attached to the existing run instead of creating a new one.
        Assert.Equal(runId, (int)step["pipelineRunId"]);
        // WaitTask waits on the step's own job. WaitRun then waits until the run status has been
        // recomputed.
        Assert.True((bool)(await WaitTask(d, (string)step["jobId"]))["isComplete"]);
        run = await WaitRun(d, runId);
        // Both steps are now identical, so the run that was Different becomes Identical.
        Assert.Equal("Identical", (string)run["status"]);
        // The rerun step points to a new comparison result, not to the one recorded by the first
        // run.
        Assert.NotEqual((int)steps[1]["comparisonResultId"], (int)run["steps"][1]["comparisonResultId"]);

        // A stage's database gone: its comparison fails, the run says so.
        dev.Dispose();
        // This is a fresh full run, so its id differs from runId.
        started = await Call(d, "POST", $"/api/pipelines/{pid}/run");
        run = await WaitRun(d, (int)started["pipelineRunId"]);
        // Either status is accepted, because only step 0 touches dev and the other step can still
        // succeed.
        Assert.Contains((string)run["status"], new[] { "Error", "Partial" });
        // Step 0 is dev-to-test, the comparison that uses the disposed database.
        Assert.Equal("Failed", (string)run["steps"][0]["status"]);

        var runs = await Call(d, "GET", $"/api/pipelines/{pid}/runs");
        // The runs list puts the newest run first.
        Assert.Equal([(int)started["pipelineRunId"], runId], runs.Select(r => (int)r["runId"]));
        // This single DELETE removes every run of the pipeline.
        await Call(d, "DELETE", $"/api/pipelines/{pid}/runs");
        Assert.Empty(await Call(d, "GET", $"/api/pipelines/{pid}/runs"));
    }
}
