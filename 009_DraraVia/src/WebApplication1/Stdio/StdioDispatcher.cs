/*
 * Builds a table of HTTP routes, each pairing a method name with an anchored, case-insensitive
 * regular expression and an async handler that takes a DispatchContext and returns an object or
 * null. Named groups such as id, cid or snapshotId in the patterns capture path segments for the
 * handlers to read. The constructor fills the table once per instance through the
 * Get/Post/Put/Delete/Patch helpers. RequiresActiveLicence is a separate static predicate over
 * method, path and a service provider. For GET requests that look like project comparisons, it may
 * query the database through PgCompareContext.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using DraraVia.Models;

namespace WebApplication1.Stdio;

/// <summary>
/// Maps (METHOD PATH) to a controller action.
/// </summary>
public partial class StdioDispatcher
{
    /// <summary>
    /// Service provider handed in at construction; the shown members only store it.
    /// </summary>
    private readonly IServiceProvider _sp;
    /// <summary>
    /// Routes are appended in registration order. The method is stored as an upper-case literal,
    /// and the regex is already wrapped by Rx.
    /// </summary>
    private readonly List<(string Method, Regex Pattern, Func<DispatchContext, Task<object?>> Handler)> _routes = new();

    // The licence gate. The blocked surface is analysis/draft/deploy/settings (non-GET
    // Projects/Data Projects, report generation, export, scripts folders, snapshot writes,
    // Pipelines authoring); licence, tasks, feedback, deletions and SAMPLE COMPARISONS stay
    // allowed while expired. A sample comparison is a read-only demo by design and must stay
    // viewable after the licence lapses.
    internal static bool RequiresActiveLicence(string method, string path, IServiceProvider scope)
    {
        // Prefix test, not a segment test. "/api/pipelines" also covers "/api/pipelines/7/run" and
        // any path that merely begins with those characters.
        bool Is(string prefix) => path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        bool Method(string m) => string.Equals(method, m, StringComparison.OrdinalIgnoreCase);

        // The rules are early returns checked top to bottom, so the first rule that fires decides
        // the answer. The exemptions therefore have to come before the gates below them.
        if (Is("/api/licence") || Is("/api/tasks") || Is("/api/feedback")) return false;
        if (Is("/api/projects/sample")) return false;   // demo playground stays open when expired
        // This sits ahead of every path-specific gate, so it applies to DELETE on any path.
        if (Method("DELETE"))            return false;   // removing a row is a recovery path
        // This may hit the database, so it runs after the cheap string exemptions above.
        if (IsSampleProjectComparison(method, path, scope)) return false;   // sample demo playground
        // Pipelines: reads stay open when expired; any change (and starting a run) locks.
        if (Is("/api/pipelines") || Is("/api/pipelineruns")) return !Method("GET");
        // POST /api/comparisons/5/report ends with "/report" and is gated. Pipeline-run reports
        // were already gated by the pipeline rule above.
        if (path.EndsWith("/report", StringComparison.OrdinalIgnoreCase))            return true;
        // "/api/scripts/draft" does not start with "/api/scriptsfolder". It reaches no rule and
        // ends up allowed.
        if (Is("/api/scriptsfolder")) return true; // folder reads power Write Reports; gate the whole family
        if (path.EndsWith("/createScriptsFolder", StringComparison.OrdinalIgnoreCase)) return true;
        if (path.EndsWith("/export", StringComparison.OrdinalIgnoreCase))            return true;

        // Covers both families. POST /api/dataprojects/csv/columns and POST
        // /api/dataprojects/5/compare are therefore gated as writes.
        bool isProjectRoute = Is("/api/projects") || Is("/api/dataprojects");
        if (isProjectRoute && !Method("GET"))                                             return true; // any write is gated
        // Matches both /api/projects/5/compare and /api/projects/5/compare/9. A GET that
        // IsSampleProjectComparison accepted has already returned false before reaching this line.
        if (isProjectRoute && Method("GET") && (path.EndsWith("/compare", StringComparison.OrdinalIgnoreCase)
            || path.Contains("/compare/", StringComparison.OrdinalIgnoreCase)))     return true; // deprecated alias

        // Baseline snapshots take a live grab of the target database, the same remote-only analysis as
        // project comparisons, so any snapshot write (create/delete) is gated. GET stays open so an
        // expired account can still see and recover the baselines it already took.
        if (Is("/api/snapshots") && !Method("GET"))                                 return true;
        // Any path no rule names, such as connections or comparison reads, stays open.
        return false;
    }

    // A request lists "sample" comparisons when it reads the comparisons of the sample project.
    private static bool IsSampleProjectComparison(string method, string path, IServiceProvider scope)
    {
        // A null provider or any non-GET method short-circuits to false before the regex or
        // database is touched.
        if (scope is null || !string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase)) return false;
        var m = ProjectCompareRoute.Match(path);
        if (!m.Success) return false;
        // GetService returns null when the context is not registered, which here means the request
        // is not treated as a sample.
        var db = scope.GetService<PgCompareContext>();
        if (db is null) return false;
        // The id is read from the "id" group of ProjectCompareRoute's match.
        int projectId = int.Parse(m.Groups["id"].Value);
        // EF Core turns Any into a single existence query. The result is true only when the
        // project exists and is flagged IsSample.
        return db.Projects.Any(p => p.ProjectId == projectId && p.IsSample);
    }

    /// <summary>
    /// Every route regex is built and compiled here, once per dispatcher instance.
    /// </summary>
    public StdioDispatcher(IServiceProvider sp) { _sp = sp; RegisterRoutes(); }

    private void Get(string pattern, Func<DispatchContext, Task<object?>> h)    => _routes.Add(("GET",    Rx(pattern), h));
    private void Post(string pattern, Func<DispatchContext, Task<object?>> h)   => _routes.Add(("POST",   Rx(pattern), h));
    private void Put(string pattern, Func<DispatchContext, Task<object?>> h)    => _routes.Add(("PUT",    Rx(pattern), h));
    private void Delete(string pattern, Func<DispatchContext, Task<object?>> h) => _routes.Add(("DELETE", Rx(pattern), h));
    private void Patch(string pattern, Func<DispatchContext, Task<object?>> h)  => _routes.Add(("PATCH",  Rx(pattern), h));

    /// <summary>
    /// Wraps the pattern in ^ and $ so it must match the whole path. "/api/projects" therefore does
    /// not match "/api/projects/5". Patterns that already end in $ still work, since the extra
    /// anchor matches at the same end.
    /// </summary>
    private static Regex Rx(string p) => new("^" + p + "$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private void RegisterRoutes()
    {
        // "ping" and "kill" would also fit the [^/]+ id pattern below. They are registered ahead
        // of it, so they come earlier in the table's order.
        Get("/api/tasks/ping", TasksPing);
        Get("/api/tasks/kill", TasksKill);
        Get("/api/tasks/(?<id>[^/]+)/progress", TaskProgress);
        Get("/api/tasks/(?<id>[^/]+)/cancel", TaskCancel);
        Get("/api/tasks/(?<id>[^/]+)", TaskGet);

        // The anchored patterns in this group do not overlap. For example,
        // /compare/(?<snapshotId>) and /compare differ by a segment, and the \d+ id keeps "sample"
        // out of the id routes.
        Get("/api/projects", ProjectsList);
        Post("/api/projects/sample", ProjectsCreateSample);
        Get(@"/api/projects/(?<id>\d+)/comparisons", ProjectComparisons);
        Get(@"/api/projects/(?<id>\d+)/deployments", ProjectDeployments);
        Get(@"/api/projects/(?<id>\d+)/compare/(?<snapshotId>\d+)", ProjectCompareSnapshot);
        Get(@"/api/projects/(?<id>\d+)/compare", ProjectCompare);
        Get(@"/api/projects/(?<id>\d+)", ProjectGet);
        Post("/api/projects", ProjectCreate);
        Put(@"/api/projects/(?<id>\d+)", ProjectUpdate);
        Delete(@"/api/projects/(?<id>\d+)", ProjectDelete);

        Get("/api/pipelines", PipelinesList);
        // Only digits are accepted for ids here. "/api/pipelines/abc" matches no pipeline route.
        Get(@"/api/pipelines/(?<id>\d+)$", PipelineGet);
        Post("/api/pipelines", PipelineCreate);
        Put(@"/api/pipelines/(?<id>\d+)", PipelineUpdate);
        Delete(@"/api/pipelines/(?<id>\d+)", PipelineDelete);
        Post(@"/api/pipelines/(?<id>\d+)/duplicate", PipelineDuplicate);
        Post(@"/api/pipelines/(?<id>\d+)/run$", PipelineRun);
        Post(@"/api/pipelines/(?<id>\d+)/run/step/(?<step>\d+)", PipelineRunStep);
        Get(@"/api/pipelines/(?<id>\d+)/runs", PipelineRuns);
        Delete(@"/api/pipelines/(?<id>\d+)/runs", PipelineRunsDelete);
        Patch(@"/api/pipelines/(?<id>\d+)/stages", PipelineStagesPatch);
        Patch(@"/api/pipelines/(?<id>\d+)/stage-positions", PipelineStagePositions);
        Post(@"/api/pipelines/(?<id>\d+)/stages", PipelineStageAdd);
        Delete(@"/api/pipelines/(?<id>\d+)/stages/(?<stageId>\d+)", PipelineStageDelete);
        Get(@"/api/pipelineruns/(?<id>\d+)", PipelineRunGet);
        Post(@"/api/pipelineruns/(?<id>\d+)/report", PipelineRunReport);

        // "search" and "delta" cannot collide with the \d+ id routes in this group.
        Get("/api/comparisons/search", ComparisonsSearch);
        Get("/api/comparisons/delta", ComparisonsDelta);
        Get(@"/api/comparisons/(?<id>\d+)/differences/(?<sinceId>\d+)$", ComparisonDifferencesSince);
        Get(@"/api/comparisons/(?<cid>\d+)/differences/(?<did>\d+)/details", DifferenceDetails);
        Get(@"/api/comparisons/(?<cid>\d+)/differences/(?<did>\d+)/change", DifferenceChange);
        Get(@"/api/comparisons/(?<cid>\d+)/differences/(?<did>\d+)/create", DifferenceCreate);
        // Told apart from the did routes by segment count: /differences/5/6/create against
        // /differences/5/create.
        Get(@"/api/comparisons/(?<cid>\d+)/differences/(?<xOid>\d+)/(?<yOid>\d+)/create", DifferenceCreateByOids);
        Get(@"/api/comparisons/(?<cid>\d+)/differences/(?<did>\d+)/related", DifferenceRelated);
        Get(@"/api/comparisons/(?<cid>\d+)/differences/(?<did>\d+)/children", DifferenceChildren);
        Get(@"/api/comparisons/(?<id>\d+)/differences", ComparisonDifferences);
        Get(@"/api/comparisons/(?<id>\d+)/statistics", ComparisonStatistics);
        Post(@"/api/comparisons/(?<cid>\d+)/report", GenerateReport);
        Get(@"/api/comparisons/(?<id>\d+)", ComparisonGet);
        Get("/api/comparisons", ComparisonsList);
        Post("/api/comparisons", ComparisonCreate);
        Delete(@"/api/comparisons/(?<id>\d+)", ComparisonDelete);
        Patch(@"/api/comparisons/(?<id>\d+)/star", ComparisonStar);
        Patch(@"/api/comparisons/(?<id>\d+)/note", ComparisonNote);

        Get("/api/connections/detect", ConnectionsDetect);
        Get("/api/connections", ConnectionsList);
        Get(@"/api/connections/(?<id>\d+)/test", ConnectionTest);
        Get(@"/api/connections/(?<id>\d+)/databases", ConnectionDatabases);
        Get(@"/api/connections/(?<id>\d+)/databaseobjectcounts", ConnectionDatabaseObjectCounts);
        // The database name may be any single non-slash segment. This route needs four segments
        // after /api, so it does not compete with /test or /databases.
        Get(@"/api/connections/(?<id>\d+)/(?<dbName>[^/]+)/schemas", ConnectionSchemas);
        Post(@"/api/connections/(?<id>\d+)/createScriptsFolder", ConnectionCreateScriptsFolder);
        Post(@"/api/connections/(?<id>\d+)/databases/create", ConnectionCreateDatabase);
        Post("/api/connections/test", ConnectionTestUnsaved);
        Post("/api/connections/databases", ConnectionDatabasesUnsaved);
        Post("/api/connections", ConnectionCreate);
        Put(@"/api/connections/(?<id>\d+)", ConnectionUpdate);
        Get(@"/api/connections/(?<id>\d+)/dependents", ConnectionDependents);
        Get(@"/api/connections/(?<id>\d+)", ConnectionGet);
        Delete(@"/api/connections/(?<id>\d+)", ConnectionDelete);

        Get("/api/licence", LicenceGet);
        Post("/api/licence", LicenceSet);

        Get("/api/snapshots", SnapshotsList);
        // Four captured segments (id, pid, type and oid) separate this route from SnapshotGet's
        // single id.
        Get(@"/api/snapshots/(?<id>\d+)/(?<pid>\d+)/(?<type>[^/]+)/(?<oid>\d+)", SnapshotObject);
        Get(@"/api/snapshots/(?<id>\d+)", SnapshotGet);
        Post("/api/snapshots", SnapshotCreate);
        Delete(@"/api/snapshots/(?<id>\d+)", SnapshotDelete);

        Get("/api/deployments", DeploymentsList);
        // Listed among the deployment routes, but its path lies under /api/comparisons. The extra
        // /recompare segment keeps it apart from ComparisonGet.
        Get(@"/api/comparisons/(?<id>\d+)/recompare", ComparisonRecompare);
        Get(@"/api/deployments/(?<id>\d+)/recompare", DeploymentRecompare);
        Get(@"/api/deployments/(?<id>\d+)", DeploymentGet);
        Post("/api/deployments", DeploymentCreate);
        Delete(@"/api/deployments/(?<id>\d+)", DeploymentDelete);

        Post("/api/scripts/draft", ScriptDraft);
        Post("/api/scripts/draft/prewarm", ScriptDraftPrewarm);
        Post("/api/scripts/text", ScriptText);
        Get(@"/api/scriptsfolder/(?<id>\d+)", ScriptsFolderGet);

        Get("/api/dataprojects", DataProjectsList);
        Get(@"/api/dataprojects/(?<id>\d+)/comparisons", DataProjectComparisons);
        Post(@"/api/dataprojects/(?<id>\d+)/compare", DataProjectCompare);
        Get(@"/api/dataprojects/(?<id>\d+)/draft", DataProjectDraft);
        Get(@"/api/dataprojects/(?<id>\d+)", DataProjectGet);
        Post("/api/dataprojects", DataProjectCreate);
        Put(@"/api/dataprojects/(?<id>\d+)", DataProjectUpdate);
        Delete(@"/api/dataprojects/(?<id>\d+)", DataProjectDelete);
        Patch(@"/api/dataprojects/(?<id>\d+)/tableConfigs", DataProjectTableConfigs);
        // "csv" is not digits, so this path never reaches the (?<id>\d+) routes of the same
        // family.
        Post("/api/dataprojects/csv/columns", DataProjectCsvColumns);

        Get(@"/api/datacomparisons/(?<id>\d+)", DataComparisonGet);
        Get(@"/api/datacomparisons/(?<id>\d+)/differences", DataComparisonDifferences);
        Get(@"/api/datacomparisons/(?<id>\d+)/objectDifferences/(?<sinceId>\d+)", DataComparisonObjectDifferences);
        Get(@"/api/datacomparisons/(?<comparisonId>\d+)/differences/(?<differenceId>\d+)/all", DataDifferenceAll);
        Get(@"/api/datacomparisons/(?<comparisonId>\d+)/differences/(?<differenceId>\d+)/deleted", DataDifferenceDeleted);
        Get(@"/api/datacomparisons/(?<comparisonId>\d+)/differences/(?<differenceId>\d+)/identical", DataDifferenceIdentical);
        Get(@"/api/datacomparisons/(?<comparisonId>\d+)/differences/(?<differenceId>\d+)/different", DataDifferenceDifferent);
        Get(@"/api/datacomparisons/(?<comparisonId>\d+)/differences/(?<differenceId>\d+)/new", DataDifferenceNew);
        Get(@"/api/datacomparisons/(?<id>\d+)/statistics", DataComparisonStatistics);
        // Gated by the "/export" suffix rule in RequiresActiveLicence.
        Post(@"/api/datacomparisons/(?<id>\d+)/export", DataComparisonExport);
        Patch(@"/api/datacomparisons/(?<id>\d+)/star", DataComparisonStar);
        Patch(@"/api/datacomparisons/(?<id>\d+)/note", DataComparisonNote);
        Delete(@"/api/datacomparisons/(?<id>\d+)", DataComparisonDelete);

        Post("/api/datascripts/draft", DataScriptDraft);
        Post("/api/datascripts/run", DataScriptRun);
        Post("/api/datascripts/text", DataScriptText);
        // A PUT on a deployment. It is not DELETE and ends in neither "/report" nor "/export", so
        // the licence predicate leaves it open.
        Put(@"/api/deployments/(?<id>\d+)/retry", DeploymentRetry);
    }
}
