/*
 * Reads newline-delimited JSON requests from stdin, matches each one against a route table of
 * (method, regex, handler) entries, and writes a JSON envelope back on stdout holding the request
 * id and either a result or an error. RunAsync owns the read loop and hands each line to
 * HandleLine on the thread pool. HandleLine parses the message, folds any query string in the path
 * into the query object, creates a fresh service scope, applies the licence gate and then awaits
 * the handler. Write and EmitEvent share one static lock, and DispatchAsync does the same matching
 * for a single call but returns JSON instead of writing it.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using Comparison;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraraVia.Controllers;
using DraraVia.Models;
using DraraVia.Presentation;
using DraraVia.Services;

namespace WebApplication1.Stdio
{
    /// <summary>
    /// Headless bridge: maps a JSON message {id, method, path, query, body} onto the registered
    /// route handlers and writes back {id, result|error} as one JSON line on stdout.
    ///
    /// Concurrency: operations are dispatched asynchronously and a response line is
    /// written as soon as each completes, so the UI can keep issuing new requests while
    /// a potentially long-running compare is in progress. Each operation resolves its
    /// dependencies from its OWN service scope (disposed when the operation completes), so
    /// DbContexts are never shared or used from multiple threads simultaneously.
    /// Writes are serialized by a lock so lines never interleave, and responses may come
    /// back out of order (the correlation id ties each back to its request).
    /// </summary>
    public partial class StdioDispatcher
    {
        /// <summary>
        /// Loads the comparison header and its non-identical difference models, optionally narrowed
        /// to IncludedDifferences, and deserializes them in parallel. These, the stored
        /// dependencies and the project's scripting options go to the change-script creator. The
        /// formatted script is saved as a draft and returned with its id and metadata.
        /// </summary>
        private static DraftScript BuildDraft(IServiceProvider scope, DraftScriptOptions opts)
        {
            // Only five columns are projected; an unknown id makes FirstOrDefault return null,
            // which the ?? turns into InvalidOperationException.
            var comparison =
            (from c in scope.GetRequiredService<PgCompareContext>().Comparisons
             where c.Id == opts.ComparisonResultId
             select new { c.ProjectId, c.SerializedDependencies, c.XDatabaseName, c.YDatabaseName, c.CreatedAt }).FirstOrDefault()
                ?? throw new InvalidOperationException("Comparison not found");

            // Still an IQueryable here, so the optional filter below is composed into the same
            // database query rather than applied in memory.
            var pendingModels =
                scope.GetRequiredService<PgCompareContext>().ComparisonModels
                .Where(c => c.ComparisonResultId == opts.ComparisonResultId && c.Status != "Identical")
                .Select(c => new { c.Id, c.SerializedComparison });

            // A null IncludedDifferences makes `?.Count > 0` false, and so does an empty one, so
            // both mean every non-identical difference is scripted.
            if (opts.IncludedDifferences?.Count > 0)
                pendingModels = pendingModels.Where(c => opts.IncludedDifferences.Contains(c.Id));

            // With 8 processors this gives 6 workers; on 1 to 4 processors the floor of 2 applies.
            int parallelism = Math.Max(2, Environment.ProcessorCount - 2);
            // ToList runs the query first so deserialization happens in memory, and AsOrdered
            // keeps the changes in the order the rows were fetched despite the parallel work.
            var changes = pendingModels
                .ToList()
                .AsParallel()
                .AsOrdered()
                .WithDegreeOfParallelism(parallelism)
                .Select(c => JsonConvert
                    .DeserializeObject<DraraVia.Dto.ComparisonDto>(
                        c.SerializedComparison, ComparisonModel.SerializationSettings)
                    .ToComparison())
                .ToList();

            // Without a project id, or when the id no longer matches a project, a default Project
            // stands in so GetScriptingOptions still yields options.
            var project =
                comparison.ProjectId.HasValue ?
                    scope.GetRequiredService<PgCompareContext>().Projects
                    .FirstOrDefault(p => p.ProjectId == comparison.ProjectId) :
                    null;
            project = project ?? new Project();
            Scripting.Statements.Create.Table.ScriptingOptions scriptingOptions =
                project.GetScriptingOptions();
            // Progress logging is the only scripting option taken from the request.
            scriptingOptions.IncludeProgressLogging = opts.IncludeProgressLogging;

            var creator = scope.GetRequiredService<IChangeScriptCreator>();
            // A null dependency payload is swapped for an empty string, and a null result from
            // deserializing falls back to an empty list, so the creator always receives a list.
            var dependencies = JsonConvert.DeserializeObject<List<Catalogs.PgDepend>>(comparison.SerializedDependencies ?? "") ?? new List<Catalogs.PgDepend>();
            var plan = creator.CreateChangeScript(
                changes!,
                opts.Direction,
                dependencies,
                scriptingOptions);

            var ps = scope.GetRequiredService<Scripting.Formatting.IScriptFormatter>();
            var formattedScript = ps.Format(plan);

            var ds = scope.GetRequiredService<DraraVia.Controllers.IDraftScriptService>();
            // The draft id returned here is what goes back to the caller with the script.
            int draftId = ds.AddDraft(formattedScript);

            var asmVer = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            var meta = new ScriptMetadata
            {
                SourceDatabase = comparison.XDatabaseName ?? string.Empty,
                TargetDatabase = comparison.YDatabaseName ?? string.Empty,
                ComparedAt = comparison.CreatedAt,
                GeneratedAt = DateTime.Now,
                Version = asmVer?.ToString(3) ?? "unknown"
            };
            return new DraftScript(formattedScript, draftId, meta);
        }

        /// <summary>
        /// Returns a short id at once and runs the work on the thread pool in a scope created for
        /// that job, so it does not depend on the request scope, which is disposed once the handler
        /// returns. A failure is only logged to stderr with the id.
        /// </summary>
        private static string BackgroundJob(IServiceProvider sp, Func<IServiceProvider, Task> work)
        {
            // "stdio-" plus the first 8 hex digits of a new GUID, giving a 14-character id.
            string jobId = "stdio-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            _ = Task.Run(async () =>
            {
                // The job's scope is disposed once the work finishes or throws.
                using var scope = sp.CreateScope();
                try { await work(scope.ServiceProvider); }
                catch (Exception ex) { Console.Error.WriteLine($"[stdio] background job {jobId} failed: {ex}"); }
            });
            return jobId;
        }

        /// <summary>
        /// Treats the "snapshotId" path value as a deployment id and uses the X snapshot of that
        /// deployment's before-deploy comparison as the baseline. If the deployment or that
        /// comparison is missing, the baseline is null.
        /// </summary>
        private Task<object> ProjectCompareSnapshot(DispatchContext ctx)
        {
            int projectId = ctx.PathInt("id");
            int? snapshotId = ctx.PathInt("snapshotId");
            // Include loads the ComparisonBeforeDeploy navigation in the same query so the chained
            // ?. reads below have data.
            int? beforeSnapshotId = ctx.Scope.GetRequiredService<PgCompareContext>().Deployments
                .Where(d => d.Id == snapshotId)
                .Include("ComparisonBeforeDeploy")
                .FirstOrDefault()?.ComparisonBeforeDeploy?.XSnapshotId;
            return Task.FromResult<object>(EnqueueComparisonBackground(ctx, projectId, beforeSnapshotId, snapshotId));
        }

        /// <summary>
        /// Sample projects start through IProjectService and get back a "/api/tasks/" job path.
        /// Every other id, including one with no project, is queued as a background comparison with
        /// no snapshot ids.
        /// </summary>
        private Task<object> ProjectCompare(DispatchContext ctx)
        {
            int projectId = ctx.PathInt("id");
            var project = ctx.Scope.GetRequiredService<PgCompareContext>().Projects.Find(projectId);
            // `== true` is needed because project is null when the id is not found.
            if (project?.IsSample == true)
            {
                string jid = ctx.Scope.GetRequiredService<IProjectService>().StartComparison(projectId);
                return Task.FromResult<object>(new { jobId = "/api/tasks/" + jid });
            }
            return Task.FromResult<object>(EnqueueComparisonBackground(ctx, projectId, null, null));
        }

        private Task<object> PipelineRun(DispatchContext ctx)
        {
            return Task.FromResult<object>(EnqueuePipelineBackground(ctx, ctx.PathInt("id")));
        }

        private Task<object> PipelineRunStep(DispatchContext ctx)
        {
            return Task.FromResult<object>(EnqueuePipelineStepBackground(ctx, ctx.PathInt("id"), ctx.PathInt("step")));
        }

        /// <summary>
        /// Generates the report synchronously within the request and answers with a null result
        /// once it is done.
        /// </summary>
        private Task<object> PipelineRunReport(DispatchContext ctx)
        {
            var opts = ctx.Body<CsvOptions>();
            var db = ctx.Scope.GetRequiredService<PgCompareContext>();
            GeneratePipelineReport(db, ctx.PathInt("id"), opts);
            return Task.FromResult<object>(null);
        }


        /// <summary>
        /// Returns create scripts for the X and Y sides of one difference, cached by comparison id,
        /// difference id and the column-order flag. The factory opens its own scope from _sp rather
        /// than using ctx.Scope.
        /// </summary>
        private async Task<object> DifferenceCreate(DispatchContext ctx)
        {
            var svc = ctx.Scope.GetRequiredService<ICreateScriptCacheService>();
            int cid = ctx.PathInt("cid");
            int did = ctx.PathInt("did");
            // A missing or unparsable value leaves ignoreColumnOrder false.
            bool.TryParse(ctx.Q("ignoreColumnOrder"), out bool ignoreColumnOrder);
            var pair = await svc.GetOrCreate(cid, did, ignoreColumnOrder, () =>
            {
                using var innerScope = _sp.CreateScope();
                var innerCtx = innerScope.ServiceProvider;
                var pg = innerCtx.GetRequiredService<PgCompareContext>();
                var creator = innerCtx.GetRequiredService<ScriptPlanning.ICreateScriptCreator>();
                var formatter = innerCtx.GetRequiredService<Scripting.Formatting.IScriptFormatter>();

                // load the comparison being diffed and its project's scripting options
                string serialized = pg.ComparisonModels
                    .Where(c => c.Id == did && c.ComparisonResultId == cid)
                    .Select(c => c.SerializedComparison)
                    .SingleOrDefault();
                // A difference that does not exist or belongs to another comparison makes the
                // factory return (null, null).
                if (serialized == null) return (null, null);
                int? projId = pg.Comparisons
                    .Where(c => c.Id == cid)
                    .Select(c => c.ProjectId)
                    .SingleOrDefault();
                var project = pg.Projects.FirstOrDefault(p => p.ProjectId == projId);
                var comparison = JsonConvert
                    .DeserializeObject<DraraVia.Dto.ComparisonDto>(serialized,
                        ComparisonModel.SerializationSettings)
                    .ToComparison();
                project = project ?? new Project();
                Scripting.Statements.Create.Table.ScriptingOptions scriptingOptions =
                    project.GetScriptingOptions();
                // "Ignore column order" is achieved by ordering columns by name on both sides.
                scriptingOptions.OrderColumnsByName = ignoreColumnOrder;

                // Both sides are scripted with the same options so their text can be compared line
                // for line.
                return (
                    CreateScript(creator, formatter, scriptingOptions, comparison.XObject),
                    CreateScript(creator, formatter, scriptingOptions, comparison.YObject));
            });
            return new { x = pair.Item1, y = pair.Item2 };
        }

        /// <summary>
        /// Shared by Write and EmitEvent so a response and an event can never mix on one stdout
        /// line.
        /// </summary>
        private static readonly object WriteLock = new object();
        private static readonly Regex ProjectCompareRoute =
          new Regex(@"^/api/projects/(?<id>\d+)/compare(/\d+)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Include keeps `"result": null` in envelopes, and Ignore drops back-references instead of
        /// throwing on cyclic object graphs.
        /// </summary>
        private static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            // PascalCase DTO properties -> camelCase over the wire.
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// The envelope has either a result or an error, never both; a null error means success
        /// even when the result itself is null.
        /// </summary>
        private static void Write(string id, object result, string error = null)
        {
            object env = error == null
                ? (object)new { id, result }
                : new { id, error };
            string line = JsonConvert.SerializeObject(env, WriteSettings);
            // Serialization happens before the lock, so only the console writes are held under it.
            lock (WriteLock)
            {
                Console.WriteLine(line);
                Console.Out.Flush();
                Console.Error.WriteLine($"[stdio] Write flushed id={id} len={line.Length}");
            }
        }

        /// <summary>
        /// Push an unsolicited event (e.g. {"event":"licence-changed","payload":true})
        /// to the UI. Uses the shared WriteLock so it never interleaves with a
        /// request response. Safe to call from background services.
        /// </summary>
        public static void EmitEvent(string eventName, object payload)
        {
            // The @ prefix lets the anonymous property be called "event", a C# keyword.
            object env = new { @event = eventName, payload };
            string line = JsonConvert.SerializeObject(env, WriteSettings);
            lock (WriteLock)
            {
                Console.WriteLine(line);
                Console.Out.Flush();
            }
        }

        // ------------------------------------------------------------------
        // Dispatch a single request without stdio framing.
        // ------------------------------------------------------------------
        public async Task<(string result, string error)> DispatchAsync(string method, string path,
            IEnumerable<KeyValuePair<string, string>> queryParams, JToken body)
        {
            // Duplicate keys in queryParams overwrite one another, so the last value wins.
            var q = new JObject();
            foreach (var kv in queryParams) q[kv.Key] = kv.Value;

            // The first route whose method and regex both match handles the request, so table
            // order decides between overlapping patterns.
            foreach (var (m, route, handler) in _routes)
            {
                if (!string.Equals(m, method, StringComparison.OrdinalIgnoreCase)) continue;
                var match = route.Match(path);
                if (!match.Success) continue;

                using var scope = _sp.CreateScope();
                // With no active licence on a gated route, an error string is returned and the
                // handler never runs.
                if (RequiresActiveLicence(m, path, scope.ServiceProvider) &&
                    !scope.ServiceProvider.GetRequiredService<Utils.ILicenceService>().GetLicenceInfo().LicenceActive)
                    return (null, "Licence not active");

                var ctx = new DispatchContext(match, q, body, scope.ServiceProvider);
                object result = await handler(ctx);
                // Uses the same settings as stdout responses, so both entry points produce the
                // same JSON shape.
                string json = JsonConvert.SerializeObject(result, WriteSettings);
                return (json, null);
            }
            return (null, "No route: " + method + " " + path);
        }

        /// <summary>
        /// Switches both console streams to UTF-8 without a byte-order mark, so the first line in
        /// either direction does not begin with stray bytes.
        /// </summary>
        public async Task RunAsync(CancellationToken ct)
        {
            var utf8NoBom = new System.Text.UTF8Encoding(false);
            Console.InputEncoding = utf8NoBom;
            Console.OutputEncoding = utf8NoBom;
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), utf8NoBom, 65536) { AutoFlush = true });
            Console.SetIn(new StreamReader(Console.OpenStandardInput(), utf8NoBom));
            var pending = new List<Task>();
            while (!ct.IsCancellationRequested)
            {
                string line = await Console.In.ReadLineAsync();
                if (line == null) break; // UI closed stdin
                if (string.IsNullOrWhiteSpace(line)) continue;
                // Each line runs on the thread pool without being awaited, so the next request is
                // read at once and responses can come back in any order.
                pending.Add(Task.Run(() => HandleLine(line), ct));
            }
            // After stdin closes or cancellation is seen, in-flight operations finish and write
            // their responses before RunAsync returns.
            await Task.WhenAll(pending);
        }

        private async Task HandleLine(string line)
        {
            // Defaults let the catch block still report something when the line is not valid JSON;
            // that response carries id "unknown".
            string id = "unknown", method = "?", path = "?";
            try
            {
                var msg = JObject.Parse(line);
                id = msg["id"]?.Value<string>() ?? "unknown";
                // A missing method means GET and is upper-cased, so route comparison sees e.g.
                // "post" as "POST".
                method = (msg["method"]?.Value<string>() ?? "GET").ToUpperInvariant();
                path = msg["path"]?.Value<string>() ?? "";
                var q = msg["query"] as JObject ?? new JObject();
                var body = msg["body"];
                Console.Error.WriteLine($"[stdio] >> {method} {path} (id={id})");

                // split a raw query string out of the path
                int qi = path.IndexOf('?');
                // For "/api/x?a=1&b=%20c" the path becomes "/api/x" and the query gains a="1" and
                // b=" c"; pairs without '=' are skipped.
                if (qi >= 0)
                {
                    string qs = path.Substring(qi + 1);
                    path = path.Substring(0, qi);
                    foreach (var pair in qs.Split('&', StringSplitOptions.RemoveEmptyEntries))
                    {
                        int eq = pair.IndexOf('=');
                        if (eq < 0) continue;
                        string key = Uri.UnescapeDataString(pair.Substring(0, eq));
                        string val = Uri.UnescapeDataString(pair.Substring(eq + 1));
                        // A key already in the explicit "query" object takes precedence over the
                        // same key in the path.
                        if (q[key] == null) q[key] = val;
                    }
                }

                foreach (var (m, route, handler) in _routes)
                {
                    if (!string.Equals(m, method, StringComparison.OrdinalIgnoreCase)) continue;
                    var match = route.Match(path);
                    if (!match.Success) continue;

                    // Resolve everything from this operation's OWN scope (disposed when the
                    // operation completes) so DbContexts are never shared or used from multiple
                    // threads at once — required now that operations run concurrently.
                    using var scope = _sp.CreateScope();

                    // Work requests are blocked outright when no active licence.
                    if (RequiresActiveLicence(m, path, scope.ServiceProvider) &&
                        !scope.ServiceProvider.GetRequiredService<Utils.ILicenceService>().GetLicenceInfo().LicenceActive)
                    {
                        Console.Error.WriteLine("[stdio] blocked (licence not active): " + method + " " + path);
                        // The blocked request still gets a response with its id, so the caller is
                        // not left waiting.
                        Write(id, null, "Licence not active");
                        return;
                    }

                    var ctx = new DispatchContext(match, q, body, scope.ServiceProvider);
                    Console.Error.WriteLine("[stdio] dispatching " + method + " " + path);
                    // An exception from the handler lands in the catch below and is returned as
                    // that request's error.
                    object result = await handler(ctx);
                    Console.Error.WriteLine($"[stdio] << {method} {path} (id={id}) done");
                    Write(id, result);
                    return;
                }
                Console.Error.WriteLine("[stdio] no route: " + method + " " + path);
                Write(id, null, "No route: " + method + " " + path);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[stdio] EXCEPTION {method} {path}: {ex}");
                // The client gets only the exception message; the full exception, with its stack
                // trace, goes to stderr.
                Write(id, null, ex.Message);
            }
        }
        /// <summary>
        /// A null or empty string yields null; any other text is deserialized as
        /// NewComparisonOptions.
        /// </summary>
        internal static NewComparisonOptions? ParseComparisonOptions(string? comparisonOptionsJson)
        {
            if (!string.IsNullOrEmpty(comparisonOptionsJson))
                return JsonConvert.DeserializeObject<NewComparisonOptions>(comparisonOptionsJson);
            return null;
        }

    }
}
