/*
 * Serves stored PostgreSQL schema-comparison results from PgCompareContext over HTTP and queues
 * new comparisons as Hangfire background jobs. Each stored difference is a ComparisonModels row
 * that holds summary columns (name, object type, schemas, status, X/Y oids) and a JSON-serialized
 * comparison. Listing, statistics, delta and search endpoints read only the summary columns.
 * Script, child-difference and related-object endpoints deserialize the JSON into a Comparison and
 * combine it with the owning project's scripting options. Posting creates an AppTask, and Hangfire
 * later calls CreateComparison with that task id to resolve or take the two snapshots.
 */
using Hangfire;
using Comparison;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using DraraVia.Models;
using Scripting.Statements.Create.Table;
using ScriptPlanning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Utils;
using DraraVia.Services;
using TaskStatus = DraraVia.Models.TaskStatus;
using Microsoft.Extensions.Logging;
using DraraVia.Dto;
using DraraVia.Extensions;

namespace DraraVia.Controllers
{
    [Route("api/[controller]")]
    public class ComparisonsController : Controller
    {
        /// <summary>
        /// Route name of Get(int id). Because the constant is internal, other code in the assembly
        /// can build links to a single comparison by this name instead of repeating the string.
        /// </summary>
        internal const string GET_COMPARISON_ROUTE = "GetComparison";
        private readonly IComparisonCreator m_ComparisonCreator;
        private readonly PgCompareContext m_Context;
        /// <summary>
        /// A background run of CreateComparison sets this event once it ends, whether it succeeded
        /// or failed. Because it is an AutoResetEvent, each Set releases a single waiter and then
        /// resets on its own.
        /// </summary>
        public AutoResetEvent ComparisonCreatedEvent = new AutoResetEvent(false);
        private readonly ILicenceService m_LicenceService;
        private readonly ILogger<ComparisonsController> m_Logger;
        private readonly ISentryLogger m_SentryLogger;
        private readonly ISnapshotter m_Snapshotter;
        private readonly ITaskService m_TaskService;
        /// <summary>
        /// ScriptCreator turns a whole Comparison into a ScriptPlan of change statements.
        /// CreateScriptCreator turns one database object into a create ScriptStatement. Both are
        /// used here and are also passed, with ScriptFormatter, to the HTML and CSV report writers.
        /// </summary>
        private IChangeScriptCreator ScriptCreator { get; }
        private Scripting.Formatting.IScriptFormatter ScriptFormatter { get; }
        private ICreateScriptCreator CreateScriptCreator { get; }
        private ISharedProjectsService SharedProjectsService { get; }

        /// <summary>
        /// Only stores the injected services. Nothing is queried until an action runs.
        /// </summary>
        public ComparisonsController(PgCompareContext context,
            IComparisonCreator comparisonCreator,
            ISnapshotter snapshotter,
            IChangeScriptCreator changeScriptCreator,
            Scripting.Formatting.IScriptFormatter scriptFormatter,
            ICreateScriptCreator createScriptCreator,
            ITaskService taskService,
            ILicenceService licenceService,
            ISharedProjectsService sharedProjectsService,
            ILogger<ComparisonsController> logger,
            ISentryLogger sentryLogger)
        {
            m_TaskService = taskService;
            m_Context = context;
            m_ComparisonCreator = comparisonCreator;
            m_Snapshotter = snapshotter;
            ScriptCreator = changeScriptCreator;
            ScriptFormatter = scriptFormatter;
            CreateScriptCreator = createScriptCreator;
            m_Logger = logger;
            m_SentryLogger = sentryLogger;
            m_LicenceService = licenceService;
            SharedProjectsService = sharedProjectsService;
        }

        // GET: api/comparisons
        [HttpGet]
        public IActionResult Get()
        {
            // Lists every stored comparison, inactive ones included, oldest first. CreatedAt is
            // converted to the server's local time and written in the round-trip "o" format, for
            // example 2024-01-02T10:00:00.0000000+01:00.
            return Json(m_Context.Comparisons
                .OrderBy(c => c.CreatedAt)
                .Select(c => new { id = c.Id, CreatedAt = c.CreatedAt.ToLocalTime().ToString("o") }));
        }

        // GET api/comparisons/5
        [HttpGet("{id}", Name = GET_COMPARISON_ROUTE)]
        public IActionResult Get(int id)
        {
            // Returns 404 when no row has this id. The cast to IActionResult gives both branches
            // of the conditional operator a common type.
            ComparisonResult comparison = FindComparisonResult(id);
            return comparison == null
                ? (IActionResult)NotFound()
                : Json(
                    new
                    {
                        comparison.Id, CreatedAt = comparison.CreatedAt.ToLocalTime().ToString("o"), comparison.Status,
                        comparison.XSnapshotId, comparison.YSnapshotId, comparison.ProjectId, comparison.InProgress,
                        comparison.IsSingleSchemaComparison, comparison.XSchemaName, comparison.XDatabaseName,
                        comparison.YSchemaName, comparison.YDatabaseName,
                        comparison.Duration, comparison.ComparisonOptions
                    });
        }


        [HttpGet("{id}/differences")]
        public IActionResult GetComparisonDifferences(int id)
        {
            // The projection leaves out SerializedComparison, so the response holds only the
            // summary columns. The query is not materialized here; the database is read when Json
            // serializes the IQueryable.
            var rawData = m_Context.ComparisonModels.Where(c => c.ComparisonResultId == id).Select(c =>
                new
                {
                    c.Id,
                    c.DifferenceObjectType,
                    c.Name,
                    c.XSchema,
                    c.YSchema,
                    c.Status,
                    c.X,
                    c.Y
                });

            // The comparison id is echoed next to the items so the caller can tell which
            // comparison the list belongs to.
            var result = new
            {
                id,
                items = rawData
            };

            return Json(result);
        }

        /// <summary>
        ///     Create CSV report
        /// </summary>
        /// <param name="comparisonId">The id of the comparison with which to generate the report</param>
        // POST: api/comparisons/5/report
        [HttpPost("{comparisonId}/report")]
        public IActionResult GenerateCSVReport(int comparisonId, [FromBody] CsvOptions csvOptions)
        {
            // Any exception, from the lookups or from a writer, is reported to Sentry and returned
            // as a 400 with the exception object as the body.
            try
            {
                // The Status column stores display names, so each flag adds the matching
                // DisplayName. When no flag is set the list stays empty, Contains matches nothing,
                // and the report has no rows.
                List<string> statuses = new List<string>();

                if (csvOptions.IncludeIdentical)
                {
                    statuses.Add(Comparison.DiffStatus.Identical.DisplayName);
                }

                if (csvOptions.IncludeDifferent)
                {
                    statuses.Add(Comparison.DiffStatus.Different.DisplayName);
                }

                if (csvOptions.IncludeOnlyInX)
                {
                    statuses.Add(Comparison.DiffStatus.OnlyInX.DisplayName);
                }

                if (csvOptions.IncludeOnlyInY)
                {
                    statuses.Add(Comparison.DiffStatus.OnlyInY.DisplayName);
                }

                // The raw SQL names its columns explicitly, and the filter and projection are
                // composed on top of it. The result is still an IQueryable, so the database is
                // read only when the chosen writer enumerates it.
                var comparisons = m_Context.ComparisonModels.FromSqlRaw(
                        "SELECT Id, ComparisonResultId, SerializedComparison, Status, "
                        + "Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels")
                    .Where(c => c.ComparisonResultId == comparisonId && statuses.Contains(c.Status)).Select(c =>
                        new CsvWritingService.ReportRecord
                        {
                            ObjectType = c.DifferenceObjectType,
                            ObjectName = c.Name,
                            XSchemaName = c.XSchema,
                            YSchemaName = c.YSchema,
                            Status = c.Status,
                            SerializedComparison = c.SerializedComparison
                        });

                ComparisonResult comparison =
                    m_Context.Comparisons.Where(c => c.Id == comparisonId).FirstOrDefault();

                // Scripting options come from the project that owns the comparison. They are
                // needed only by the HTML and CSV writers, which can embed create or change SQL.
                Project project = m_Context.Projects.Where(p => p.ProjectId == comparison.ProjectId).FirstOrDefault();

                ScriptingOptions options = project.GetScriptingOptions();

                // The format is matched case-insensitively, and a null or unknown value falls
                // through to CSV. For example, "HTML" picks the HTML writer and "pdf" produces a
                // CSV. Only the HTML and CSV branches receive the scripting options and the
                // IncludeCreateSQL/IncludeChangeSQL flags.
                switch (csvOptions.Format?.ToLower())
                {
                    case "html":
                        var h = new HtmlReportService(CreateScriptCreator, ScriptFormatter, ScriptCreator);
                        h.WriteHtml(csvOptions.Filename, comparisons, comparison,
                            options, csvOptions.IncludeCreateSQL, csvOptions.IncludeChangeSQL);
                        break;
                    case "json":
                        var j = new JsonReportService();
                        j.WriteJson(csvOptions.Filename, comparisons, comparison);
                        break;
                    case "xlsx":
                        var excelReportService = new ExcelReportService();
                        excelReportService.WriteExcel(csvOptions.Filename, comparisons, comparison);
                        break;
                    case "md":
                        var markdownReportService = new MarkdownReportService();
                        markdownReportService.WriteMarkdown(csvOptions.Filename, comparisons, comparison);
                        break;
                    default:
                        var csv = new CsvWritingService(CreateScriptCreator, ScriptFormatter, ScriptCreator);
                        csv.WriteCsv(csvOptions.Filename, comparisons, options, csvOptions.IncludeCreateSQL, csvOptions.IncludeChangeSQL);
                        break;
                }

                // The response has no body. The report goes wherever the writer puts
                // csvOptions.Filename.
                m_SentryLogger.Log("Report generated");
                return Ok();
            }
            catch (Exception e)
            {
                m_SentryLogger.LogException(e);
                return BadRequest(e);
            }
        }

        /// <summary>
        /// Builds the change script for one stored difference. The row is found by differenceId
        /// alone; comparisonId is used to find the project and to scope the querier.
        /// </summary>
        [HttpGet("{comparisonId}/differences/{differenceId}/change")]
        public IActionResult GetComparisonDifferenceChangeScript(int comparisonId, int differenceId)
        {
            var comparisonModel = m_Context.ComparisonModels.Where(c => c.Id == differenceId).FirstOrDefault();

            var xml = comparisonModel.SerializedComparison;
            // The stored JSON is read as a ComparisonDto with the model's shared serializer
            // settings and converted back into a Comparison object graph.
            var comparison = JsonConvert.DeserializeObject<Dto.ComparisonDto>(xml, Models.ComparisonModel.SerializationSettings).ToComparison();

            int projectId = m_Context.Comparisons.Where(c => c.Id == comparisonId).Select(c => c.ProjectId).SingleOrDefault();

            Project project = m_Context.Projects.Where(p => p.ProjectId == projectId).FirstOrDefault();

            // The plan is built in the Left direction with an empty dependency list. The querier
            // is constructed over this context, the project id, the comparison id and the current
            // row.
            ScriptPlan plan = ScriptCreator.CreateChangeScript(comparison, ScriptingDirection.Left, new List<Catalogs.PgDepend>(),
                project.GetScriptingOptions(),
                new ComparisonModelsQuerier(m_Context, project.ProjectId, comparisonId, comparisonModel));

            // Format on a ScriptPlan returns a formatted result whose ScriptText is taken. The SQL
            // string is returned JSON-encoded.
            string sql = ScriptFormatter.Format(plan).ScriptText();

            return Json(sql);
        }

        /// <summary>
        /// Returns the create scripts of both sides of one difference, found by its row id.
        /// ignoreColumnOrder comes from the query string.
        /// </summary>
        [HttpGet("{comparisonId}/differences/{differenceId}/create")]
        public IActionResult GetComparisonDifferenceCreateScript(int comparisonId, int differenceId, bool ignoreColumnOrder)
        {
            var xml = m_Context.ComparisonModels.Where(c => c.Id == differenceId).Select(c => c.SerializedComparison)
                .SingleOrDefault();

            int projectId = m_Context.Comparisons.Where(c => c.Id == comparisonId).Select(c => c.ProjectId).SingleOrDefault();

            Project project = m_Context.Projects.Where(p => p.ProjectId == projectId).FirstOrDefault();

            var comparison = JsonConvert.DeserializeObject<Dto.ComparisonDto>(xml, Models.ComparisonModel.SerializationSettings).ToComparison();

            var options = project.GetScriptingOptions();
            // ignoreColumnOrder is copied into OrderColumnsByName before either side is scripted,
            // so X and Y are rendered with the same setting.
            options.OrderColumnsByName = ignoreColumnOrder;

            // An object that exists on only one side has a null XObject or YObject, and
            // GetCreateScript turns it into an empty string.
            var xCreateScript = GetCreateScript(options, comparison.XObject);

            var yCreateScript = GetCreateScript(options, comparison.YObject);

            return Json(new
            {
                xCreateScript,
                yCreateScript
            });
        }

        /// <summary>
        /// Same result as the id-based overload, but the row is located by the catalog oids stored
        /// in the X and Y columns for this comparison.
        /// </summary>
        [HttpGet("{comparisonId}/differences/{xOid}/{yOid}/create")]
        public IActionResult GetComparisonDifferenceCreateScript(int comparisonId, uint? xOid, uint? yOid, bool ignoreColumnOrder)
        {
            Models.ComparisonModel model = null;

            // The query is chosen by which oid is absent. An object found only in Y has X NULL, so
            // xOid null and yOid 16384 gives WHERE X IS NULL AND Y = 16384 AND ComparisonResultId
            // = comparisonId. First throws InvalidOperationException when no row matches.
            if (xOid == null)
            {
                model = m_Context.ComparisonModels.FromSqlRaw(
                        "SELECT Id, ComparisonResultId, SerializedComparison, Status, "
                        + "Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels"
                        + $" WHERE X IS NULL AND Y = {yOid} AND ComparisonResultId = {comparisonId}")
                    .First();
            }
            else if (yOid == null)
            {
                model = m_Context.ComparisonModels.FromSqlRaw(
                        "SELECT Id, ComparisonResultId, SerializedComparison, Status, "
                        + "Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels"
                        + $" WHERE Y IS NULL AND X = {xOid} AND ComparisonResultId = {comparisonId}")
                    .First();
            }
            else
            {
                model = m_Context.ComparisonModels.FromSqlRaw(
                        "SELECT Id, ComparisonResultId, SerializedComparison, Status, "
                        + "Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels"
                        + $" WHERE Y = {yOid} AND X = {xOid} AND ComparisonResultId = {comparisonId}")
                    .First();
            }

            ComparisonResult comparisonResult =
                m_Context.Comparisons.Where(c => c.Id == comparisonId).FirstOrDefault();

            Project project = m_Context.Projects.Where(p => p.ProjectId == comparisonResult.ProjectId).FirstOrDefault();

            var comparison = JsonConvert.DeserializeObject<Dto.ComparisonDto>(model.SerializedComparison, Models.ComparisonModel.SerializationSettings).ToComparison();

            var options = project.GetScriptingOptions();
            // Set on the options instance used for both sides, as in the id-based overload.
            options.OrderColumnsByName = ignoreColumnOrder;

            var xCreateScript = GetCreateScript(options, comparison.XObject);

            var yCreateScript = GetCreateScript(options, comparison.YObject);

            return Json(new
            {
                xCreateScript,
                yCreateScript
            });
        }

        /// <summary>
        /// Turns one object into formatted create SQL. A null object, meaning that side lacks it,
        /// yields an empty string. Otherwise the creator builds a single statement, and the
        /// formatter's overload for a statement returns the text directly.
        /// </summary>
        private string GetCreateScript(Scripting.Statements.Create.Table.ScriptingOptions options, INameable objectToScript)
        {
            if (objectToScript == null)
            {
                return string.Empty;
            }

            ScriptStatement plan = CreateScriptCreator.CreateChangeScript(options,
                objectToScript);

            return ScriptFormatter.Format(plan);
        }

        /// <summary>
        /// Returns only rows whose Id is greater than sinceId, so a caller can fetch rows added
        /// after the last id it has seen. For example, sinceId 40 returns rows 41 and up. Each item
        /// also carries a tree of child differences.
        /// </summary>
        [HttpGet("{id}/differences/{sinceId}")]
        public IActionResult GetComparisonDifferences(int id, int sinceId)
        {
            // ToList materializes the rows before deserialization, because JsonConvert cannot run
            // inside the database query.
            var rawData = m_Context.ComparisonModels.Where(c => c.ComparisonResultId == id && c.Id > sinceId).Select(c =>
                new
                {
                    c.Id,
                    c.DifferenceObjectType,
                    c.Name,
                    c.XSchema,
                    c.YSchema,
                    c.Status,
                    c.X,
                    c.Y,
                    c.SerializedComparison
                }).ToList();

            // Every row is deserialized and walked, but the child tree is kept only for rows whose
            // status is "Different"; rows with other statuses get null.
            var diffs = rawData.Select(c =>
            {
                var testCase =
                    JsonConvert.DeserializeObject<Dto.ComparisonDto>(c.SerializedComparison, ComparisonModel.SerializationSettings).ToComparison();
                List<object> differences = GetChildren(testCase);

                return new
                {
                    c.Id,
                    c.DifferenceObjectType,
                    c.Name,
                    c.XSchema,
                    c.YSchema,
                    c.Status,
                    c.X,
                    c.Y,
                    differences = c.Status == "Different" ? differences : null
                };
            });

            var result = new
            {
                id,
                items = diffs
            };

            return Json(result);
        }

        /// <summary>
        /// Renames the one-sided statuses for display: OnlyInX becomes "New" and OnlyInY becomes
        /// "Dropped". Identical and Different keep their DisplayName.
        /// </summary>
        private string GetFriendlyStatus(Comparison.DiffStatus status)
        {
            if (status == Comparison.DiffStatus.OnlyInX)
            {
                return "New";
            }

            if (status == Comparison.DiffStatus.OnlyInY)
            {
                return "Dropped";
            }

            return status.DisplayName;
        }

        /// <summary>
        /// Builds a nested list for the UI. Property differences come first, each with its X and Y
        /// values and no children, followed by one entry per sub-comparison whose children come
        /// from a recursive call. An empty level returns null, so leaves serialize as null. For
        /// example, a table with one changed property and a column whose comparison has no entries
        /// gives two items, and the column item's differences is null.
        /// </summary>
        public List<object> GetChildren(Comparison.Comparison comparison)
        {
            var differences = new List<object>
                (
                    comparison.Differences.Select(d =>
                    {
                        return new
                        {
                            name = d.PropertyName,
                            status = GetFriendlyStatus(d.Status),
                            type = "Property",
                            xvalue = d.XValue,
                            yvalue = d.YValue,
                            differences = (List<object>)null
                        };
                    }
                ));

            // sub.Status() is called to compute each sub-comparison's status, which is then
            // relabelled by GetFriendlyStatus.
            foreach (Comparison.Comparison sub in comparison.SubComparisons)
            {
                differences.Add(new
                {
                    name = sub.Name,
                    status = GetFriendlyStatus(sub.Status()),
                    type = sub.ComparisonObjectType.DisplayName,
                    xvalue = (object)null,
                    yvalue = (object)null,
                    differences = GetChildren(sub)
                });
            }

            var finalResult = differences.ToList();

            // Returning null instead of an empty list is what marks a node as having no children.
            return finalResult.Count == 0 ? null : finalResult;
        }

        /// <summary>
        /// Returns the duration, the total row count, counts per status, and counts per object type
        /// and status. For example, 3 Identical and 2 Different rows give total 5 and outcomes
        /// [{Identical,3},{Different,2}]. The two grouped queries are lazy and run while Json
        /// serializes them. duration is the column default when the id does not exist.
        /// </summary>
        [HttpGet("{id}/statistics")]
        public IActionResult GetComparisonStatistics(int id)
        {

            var duration = m_Context.Comparisons.Where(c => c.Id == id).Select(c => c.Duration).SingleOrDefault();

            var statuses = m_Context.ComparisonModels.Where(c => c.ComparisonResultId == id)
                .GroupBy(c => c.Status)
                .Select(group => new { Status = group.Key, Count = group.Count() });

            var objectStatuses = m_Context.ComparisonModels.Where(c => c.ComparisonResultId == id)
                .GroupBy(c => new { c.DifferenceObjectType, c.Status })
                .Select(group => new { ObjectType = group.Key.DifferenceObjectType, Status = group.Key.Status, Count = group.Count() });


            var result = new
            {
                id,
                duration,
                total = m_Context.ComparisonModels.Where(c => c.ComparisonResultId == id).Count(),
                outcomes = statuses,
                objectstatuses = objectStatuses
            };

            return Json(result);
        }

        /// <summary>
        /// Compares two runs of the same project object by object. Both comparisons must belong to
        /// projectId, be active and not in progress; otherwise the result is 404.
        /// </summary>
        [HttpGet("delta")]
        public IActionResult GetDelta(int comparisonAId, int comparisonBId, int projectId)
        {
            var comparisonA = m_Context.Comparisons
                .FirstOrDefault(c => c.Id == comparisonAId && c.ProjectId == projectId && c.Active && !c.InProgress);
            var comparisonB = m_Context.Comparisons
                .FirstOrDefault(c => c.Id == comparisonBId && c.ProjectId == projectId && c.Active && !c.InProgress);

            if (comparisonA == null || comparisonB == null)
                return NotFound();

            // Only the summary columns are loaded, so nothing is deserialized for the delta.
            var rawA = m_Context.ComparisonModels
                .Where(c => c.ComparisonResultId == comparisonAId)
                .Select(c => new { c.Id, c.Name, c.DifferenceObjectType, c.XSchema, c.YSchema, c.Status })
                .ToList();

            var rawB = m_Context.ComparisonModels
                .Where(c => c.ComparisonResultId == comparisonBId)
                .Select(c => new { c.Id, c.Name, c.DifferenceObjectType, c.XSchema, c.YSchema, c.Status })
                .ToList();

            // An object is identified by name, object type and schema, where the schema is taken
            // from X, then Y, then an empty string. ToDictionary throws ArgumentException if two
            // rows of one comparison share that key.
            var mapA = rawA.ToDictionary(
                m => (m.Name, m.DifferenceObjectType, m.XSchema ?? m.YSchema ?? ""));
            var mapB = rawB.ToDictionary(
                m => (m.Name, m.DifferenceObjectType, m.XSchema ?? m.YSchema ?? ""));

            // The union covers objects present in either run. HashSet order is unspecified, so
            // items come out in no particular order.
            var allKeys = new HashSet<(string, string, string)>(mapA.Keys);
            allKeys.UnionWith(mapB.Keys);

            var items = new List<ComparisonDeltaItemDto>();
            int fixedCount = 0, regressedCount = 0, newObjectCount = 0,
                removedCount = 0, statusChangedCount = 0, unchangedCount = 0;

            foreach (var key in allKeys)
            {
                var hasA = mapA.TryGetValue(key, out var a);
                var hasB = mapB.TryGetValue(key, out var b);

                var statusA = hasA ? a.Status : null;
                var statusB = hasB ? b.Status : null;

                string category;
                // Anything other than "Identical", including the one-sided statuses, counts as a
                // difference.
                bool isDiffA = hasA && a.Status != "Identical";
                bool isDiffB = hasB && b.Status != "Identical";

                // The branch order matters. Absence is checked first, then equal statuses, then
                // the direction of change. Examples: absent in A gives NewObject; Different then
                // Identical gives Fixed; Identical then Only in X gives Regressed; Different then
                // Only in Y gives StatusChanged. Each key falls into exactly one category, so the
                // six counters add up to Items.Count.
                if (!hasA)
                {
                    category = "NewObject";
                    newObjectCount++;
                }
                else if (!hasB)
                {
                    category = "Removed";
                    removedCount++;
                }
                else if (statusA == statusB)
                {
                    category = "Unchanged";
                    unchangedCount++;
                }
                else if (isDiffA && !isDiffB)
                {
                    category = "Fixed";
                    fixedCount++;
                }
                else if (!isDiffA && isDiffB)
                {
                    category = "Regressed";
                    regressedCount++;
                }
                else
                {
                    category = "StatusChanged";
                    statusChangedCount++;
                }

                // The row ids on each side let the caller open that difference in either
                // comparison. They are null where the object is absent.
                items.Add(new ComparisonDeltaItemDto
                {
                    Name = key.Item1,
                    ObjectType = key.Item2,
                    Schema = key.Item3,
                    StatusInA = statusA,
                    StatusInB = statusB,
                    Category = category,
                    DifferenceIdInA = hasA ? a.Id : (int?)null,
                    DifferenceIdInB = hasB ? b.Id : (int?)null
                });
            }

            // Both dates use the same local round-trip format as the other endpoints.
            var result = new ComparisonDeltaDto
            {
                ComparisonAId = comparisonAId,
                ComparisonADate = comparisonA.CreatedAt.ToLocalTime().ToString("o"),
                ComparisonBId = comparisonBId,
                ComparisonBDate = comparisonB.CreatedAt.ToLocalTime().ToString("o"),
                Fixed = fixedCount,
                Regressed = regressedCount,
                NewObject = newObjectCount,
                Removed = removedCount,
                StatusChanged = statusChangedCount,
                Unchanged = unchangedCount,
                Items = items
            };

            return Json(result);
        }

        /// <summary>
        /// Rejects an invalid model or a missing body with 400. Otherwise it queues the job and
        /// returns 202. The Location header uses the GetTask route with the Hangfire job id as Id,
        /// and the body is an empty object.
        /// </summary>
        [HttpPost]
        public IActionResult Post([FromBody] NewComparisonOptions newComparisonOptions)
        {
            if (!ModelState.IsValid || newComparisonOptions == null)
            {
                return BadRequest();
            }

            string jobId = StartComparisonJob(newComparisonOptions);

            return AcceptedAtRoute("GetTask", new { Id = jobId }, new { });
        }

        /// <summary>
        /// The task is created first so the job can be given its id. The job id returned by Enqueue
        /// is then written back to the task.
        /// </summary>
        private string StartComparisonJob(NewComparisonOptions newComparisonOptions)
        {
            AppTask task = m_TaskService.CreateTask();
            task.ResourceType = ResourceType.Comparison;

            // Hangfire serializes taskId and the options and later calls CreateComparison on a
            // controller instance it creates. That call has no HTTP request behind it.
            string jobId = BackgroundJob.Enqueue(
                () => CreateComparison(task.Id, newComparisonOptions));

            m_TaskService.UpdateTaskJobId(task.Id, jobId);

            return jobId;
        }

        /// <summary>
        /// Runs on a Hangfire worker. Each side is resolved by FindSnapshot, either loaded by id or
        /// freshly taken from a connection, and then the context is saved. The async lookups are
        /// blocked on with .Result. The event is set after the try/catch, so it fires on both
        /// success and failure.
        /// </summary>
        public void CreateComparison(int taskId, NewComparisonOptions newComparisonOptions)
        {
            try
            {
                m_SentryLogger.Log("Comparison started");

                Snapshot x = FindSnapshot(newComparisonOptions.XSnapshotId, newComparisonOptions.XConnectionId)
                    .Result;
                Snapshot y = FindSnapshot(newComparisonOptions.YSnapshotId, newComparisonOptions.YConnectionId)
                    .Result;

                m_Context.SaveChanges();

                m_SentryLogger.Log("Comparison created");
            }
            catch (Exception e)
            {
                // Any failure is sent to Sentry and to the ILogger, and the task is then marked
                // Fail with the exception message.
                m_SentryLogger.LogException(e);
                m_Logger.LogError(e, "Error while creating comparison");

                // The task is loaded by id because the job receives only the id.
                AppTask task = m_TaskService.GetTaskById(taskId);

                task.TaskStatus = TaskStatus.Fail;
                task.ErrorMessage = e.Message;

                m_Context.SaveChanges();
            }

            ComparisonCreatedEvent.Set();
        }

        /// <summary>
        /// A snapshot id takes precedence over a connection id. With an id, the stored snapshot is
        /// returned, and FindAsync yields null when none exists. Without an id, connectionId.Value
        /// throws InvalidOperationException if it is null.
        /// </summary>
        private async Task<Snapshot> FindSnapshot(int? snapshotId, int? connectionId)
        {
            if (snapshotId != null)
            {
                Snapshot snapshot1 = await m_Context.Snapshots.FindAsync(snapshotId);
                return snapshot1;
            }

            ConnectionDetails connection = m_Context.ConnectionDetails.Find(connectionId);
            // A new catalog is read from the live connection with default SnapshotOptions.
            Catalogs.PgCatalog y = m_Snapshotter.TakeSnapshot(connection, new Comparison.Comparers.SnapshotOptions());

            // The new snapshot is named "connection name/database" and stored as inactive.
            // CreatedAt uses DateTime.Now, local time.
            var snapshot = new Snapshot
            {
                Catalog = y,
                ConnectionDetailsId = connectionId.Value,
                CreatedAt = DateTime.Now,
                Name = connection.Name + "/" + connection.Database,
                Active = false
            };

            m_Context.Snapshots.Add(snapshot);
            // It is saved immediately so the returned snapshot already has its database-generated
            // id.
            m_Context.SaveChanges();

            return snapshot;
        }

        /// <summary>
        /// Returns null when absent. It does not filter on Active, so comparisons marked deleted
        /// are still found.
        /// </summary>
        private ComparisonResult FindComparisonResult(int id)
        {
            return m_Context.Comparisons.FirstOrDefault(c => c.Id == id);
        }

        // DELETE api/comparisons/5
        [HttpDelete("{id}")]
        public IActionResult Delete(int id)
        {
            // Deletion is soft: the row and its differences stay, but Active becomes false, which
            // removes the comparison from the delta and search endpoints. Deleting the same id
            // again still returns 200.
            ComparisonResult comparison = FindComparisonResult(id);
            if (comparison == null)
                return NotFound();

            comparison.Active = false;
            m_Context.SaveChanges();

            m_SentryLogger.Log("Comparison deleted");
            return Ok();
        }

        // PATCH api/comparisons/{id}/star
        [HttpPatch("{id}/star")]
        public IActionResult ToggleStar(int id, [FromBody] Dto.StarDto dto)
        {
            // Sets IsStarred to the value in the body rather than flipping it, so repeating a
            // request has no further effect. Find checks entities the context already tracks
            // before querying.
            var comparison = m_Context.Comparisons.Find(id);
            if (comparison == null)
                return NotFound();

            comparison.IsStarred = dto.IsStarred;
            m_Context.SaveChanges();

            return Ok();
        }

        /// <summary>
        /// Returns two lists for one difference. "referencing" holds objects it depends on, and
        /// "referencedBy" holds objects that point at it. Each entry carries the matching
        /// difference id and status when that object is also in this comparison, and null
        /// otherwise.
        /// </summary>
        [HttpGet("{comparisonId}/differences/{differenceId}/related")]
        public IActionResult GetRelatedObjects(int comparisonId, int differenceId)
        {
            // The row must belong to comparisonId as well as match differenceId; otherwise the
            // result is 404.
            var model = m_Context.ComparisonModels
                .FromSqlRaw("SELECT Id, ComparisonResultId, SerializedComparison, Status, "
                    + "Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels")
                .Where(c => c.ComparisonResultId == comparisonId && c.Id == differenceId).FirstOrDefault();
            if (model == null)
                return NotFound();

            var comparison = JsonConvert.DeserializeObject<Dto.ComparisonDto>(model.SerializedComparison, ComparisonModel.SerializationSettings).ToComparison();

            var referencing = new List<object>();
            var referencedBy = new List<object>();

            string objectType = model.DifferenceObjectType;
            // The object's schema is taken from X and falls back to Y, and is used for all
            // matching below.
            string schema = model.XSchema ?? model.YSchema;
            string name = model.Name;

            // Only Table, View, Index and Trigger add anything. Any other object type returns two
            // empty lists.
            switch (objectType)
            {
                case "Table":
                    // Referencing: FK target tables (X preferred, Y fallback)
                    foreach (var sub in comparison.SubComparisons)
                    {
                        // Foreign keys are recognized by the DisplayName of the sub-comparison's
                        // object type.
                        if (sub.ComparisonObjectType.DisplayName == "Foreign key constraint")
                        {
                            var fk = (sub.XObject ?? sub.YObject) as DatabaseObjects.IForeignKeyConstraint;
                            if (fk != null)
                            {
                                // The referenced table is listed even when no difference row
                                // matches it; its id and status are then null.
                                var refDiff = FindDifference(comparisonId, fk.ReferencedTable, fk.ReferencedTableSchema);
                                referencing.Add(new
                                {
                                    differenceId = (int?)refDiff?.DifferenceId,
                                    status = refDiff?.Status,
                                    name = fk.ReferencedTable,
                                    schema = fk.ReferencedTableSchema,
                                    objectType = "Table",
                                    description = $"FK: {sub.Name}"
                                });
                            }
                        }
                    }

                    // Referenced by: indexes on this table
                    var indexes = m_Context.ComparisonModels
                        .Where(c => c.ComparisonResultId == comparisonId && c.DifferenceObjectType == "Index").ToList();

                    // Every Index row of the comparison is loaded and deserialized, and matching
                    // happens in memory on the index's TableName plus either schema column of the
                    // index row.
                    foreach (var indexComparison in indexes)
                    {
                        var indexComparisonObj = JsonConvert.DeserializeObject<Dto.ComparisonDto>(indexComparison.SerializedComparison, ComparisonModel.SerializationSettings).ToComparison();
                        var relatedIndex = (indexComparisonObj.XObject ?? indexComparisonObj.YObject) as DatabaseObjects.IIndex;
                        if (relatedIndex != null && relatedIndex.TableName == name
                            && (indexComparison.XSchema == schema || indexComparison.YSchema == schema))
                        {
                            referencedBy.Add(new
                            {
                                differenceId = (int?)indexComparison.Id,
                                status = indexComparison.Status,
                                name = indexComparison.Name,
                                schema = indexComparison.XSchema ?? indexComparison.YSchema,
                                objectType = "Index",
                                description = (string)null
                            });
                        }
                    }

                    // Referenced by: triggers on this table
                    var triggers = m_Context.ComparisonModels
                        .Where(c => c.ComparisonResultId == comparisonId && c.DifferenceObjectType == "Trigger").ToList();

                    // Triggers are matched the same way as indexes, through RelationName and
                    // either schema column of the trigger row.
                    foreach (var triggerComparison in triggers)
                    {
                        var triggerComparisonObj = JsonConvert.DeserializeObject<Dto.ComparisonDto>(triggerComparison.SerializedComparison, ComparisonModel.SerializationSettings).ToComparison();
                        var relatedTrigger = (triggerComparisonObj.XObject ?? triggerComparisonObj.YObject) as DatabaseObjects.ITrigger;
                        if (relatedTrigger != null && relatedTrigger.RelationName == name
                            && (triggerComparison.XSchema == schema || triggerComparison.YSchema == schema))
                        {
                            referencedBy.Add(new
                            {
                                differenceId = (int?)triggerComparison.Id,
                                status = triggerComparison.Status,
                                name = triggerComparison.Name,
                                schema = triggerComparison.XSchema ?? triggerComparison.YSchema,
                                objectType = "Trigger",
                                description = (string)null
                            });
                        }
                    }

                    // Referenced by: other tables with FKs pointing to this one
                    var foreignKeys = m_Context.ComparisonModels
                        .Where(c => c.ComparisonResultId == comparisonId && c.DifferenceObjectType == "Table" && c.Id != differenceId).ToList();

                    // Every other Table row is scanned for a foreign key that targets this table's
                    // name and schema. The current row is excluded, so a self-referencing key does
                    // not list the table under its own referencedBy.
                    var addedRelatedIds = new HashSet<int>();
                    foreach (var fkComparison in foreignKeys)
                    {
                        // The set records tables already listed so that no table is added twice.
                        if (addedRelatedIds.Contains(fkComparison.Id))
                            continue;

                        var fkComparisonObj = JsonConvert.DeserializeObject<Dto.ComparisonDto>(fkComparison.SerializedComparison, ComparisonModel.SerializationSettings).ToComparison();
                        foreach (var sub in fkComparisonObj.SubComparisons)
                        {
                            if (sub.ComparisonObjectType.DisplayName == "Foreign key constraint")
                            {
                                var fk = (sub.XObject ?? sub.YObject) as DatabaseObjects.IForeignKeyConstraint;
                                if (fk != null && fk.ReferencedTable == name && fk.ReferencedTableSchema == schema)
                                {
                                    addedRelatedIds.Add(fkComparison.Id);
                                    referencedBy.Add(new
                                    {
                                        differenceId = (int?)fkComparison.Id,
                                        status = fkComparison.Status,
                                        name = fkComparison.Name,
                                        schema = fkComparison.XSchema ?? fkComparison.YSchema,
                                        objectType = "Table",
                                        description = $"FK: {sub.Name}"
                                    });
                                    // Stopping at the first matching key means a table with
                                    // several keys to this one appears once, described by that
                                    // first key.
                                    break;
                                }
                            }
                        }
                    }
                    break;

                case "View":
                    var view = (comparison.XObject ?? comparison.YObject) as DatabaseObjects.IView;
                    // A view with no referenced objects, or an object that is not an IView, adds
                    // nothing.
                    if (view?.ReferencedObjects != null)
                    {
                        foreach (var refObj in view.ReferencedObjects)
                        {
                            // The lookup matches on name and schema only, not object type. The
                            // reported type comes from the view's own reference.
                            var refDiff = FindDifference(comparisonId, refObj.ReferencedObject.Name, refObj.ReferencedObject.SchemaName);
                            referencing.Add(new
                            {
                                differenceId = (int?)refDiff?.DifferenceId,
                                status = refDiff?.Status,
                                name = refObj.ReferencedObject.Name,
                                schema = refObj.ReferencedObject.SchemaName,
                                objectType = refObj.ReferencedObjectType.ToString(),
                                description = (string)null
                            });
                        }
                    }
                    break;

                case "Index":
                    var indexObj = (comparison.XObject ?? comparison.YObject) as DatabaseObjects.IIndex;
                    if (indexObj != null)
                    {
                        // The table is looked up in the index row's own schema, since only the
                        // table name is read from the index.
                        var tableDiff = FindDifference(comparisonId, indexObj.TableName, schema);
                        referencing.Add(new
                        {
                            differenceId = (int?)tableDiff?.DifferenceId,
                            status = tableDiff?.Status,
                            name = indexObj.TableName,
                            schema = schema,
                            objectType = "Table",
                            description = (string)null
                        });
                    }
                    break;

                case "Trigger":
                    var trigger = (comparison.XObject ?? comparison.YObject) as DatabaseObjects.ITrigger;
                    if (trigger != null)
                    {
                        // Same as for indexes: the table name comes from the trigger and the
                        // schema from the trigger's row.
                        var tableDiff = FindDifference(comparisonId, trigger.RelationName, schema);
                        referencing.Add(new
                        {
                            differenceId = (int?)tableDiff?.DifferenceId,
                            status = tableDiff?.Status,
                            name = trigger.RelationName,
                            schema = schema,
                            objectType = "Table",
                            description = (string)null
                        });

                        // The trigger function is added only when a name is present, and it is
                        // looked up in FunctionSchema.
                        if (!string.IsNullOrEmpty(trigger.FunctionName))
                        {
                            var funcDiff = FindDifference(comparisonId, trigger.FunctionName, trigger.FunctionSchema);
                            referencing.Add(new
                            {
                                differenceId = (int?)funcDiff?.DifferenceId,
                                status = funcDiff?.Status,
                                name = trigger.FunctionName,
                                schema = trigger.FunctionSchema,
                                objectType = "Function",
                                description = (string)null
                            });
                        }
                    }
                    break;
            }

            return Json(new { referencing, referencedBy });
        }

        // GET /api/comparisons/search?q={name_pattern}
        [HttpGet("search")]
        public IActionResult SearchDifferences(string q, string status, string type)
        {
            // With no filter at all, the result is an empty array instead of every row.
            if (string.IsNullOrWhiteSpace(q) && string.IsNullOrWhiteSpace(status) && string.IsNullOrWhiteSpace(type))
                return Json(new object[] { });

            // Only active, finished comparisons are searched. Their ids are loaded first and then
            // used as an IN filter.
            var activeComparisonIds = m_Context.Comparisons
                .Where(c => c.Active && !c.InProgress)
                .Select(c => c.Id)
                .ToList();

            var query = m_Context.ComparisonModels
                .Where(c => activeComparisonIds.Contains(c.ComparisonResultId));

            if (!string.IsNullOrWhiteSpace(q))
            {
                // The name filter is a case-insensitive substring match done by lowercasing both
                // sides.
                var searchTerm = q.ToLower();
                query = query.Where(c => c.Name.ToLower().Contains(searchTerm));
            }

            if (!string.IsNullOrWhiteSpace(status))
            {
                // Friendly aliases map to the stored display strings, with "new" and "dropped"
                // mirroring GetFriendlyStatus. Any other value is a case-insensitive substring
                // match; for example, "ident" matches "Identical".
                var statusMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "different", "Different" },
                    { "new", "Only in X" },
                    { "dropped", "Only in Y" },
                    { "onlyinx", "Only in X" },
                    { "onlyiny", "Only in Y" }
                };
                if (statusMap.TryGetValue(status, out var mappedStatus))
                    query = query.Where(c => c.Status == mappedStatus);
                else
                    query = query.Where(c => c.Status.ToLower().Contains(status.ToLower()));
            }

            // The type filter is a case-insensitive substring, so "tab" matches "Table".
            if (!string.IsNullOrWhiteSpace(type))
            {
                var typeTerm = type.ToLower();
                query = query.Where(c => c.DifferenceObjectType.ToLower().Contains(typeTerm));
            }

            // Results are sorted by name and capped at 20 before being loaded.
            var rawResults = query
                .OrderBy(c => c.Name)
                .Take(20)
                .Select(c => new
                {
                    name = c.Name,
                    differenceObjectType = c.DifferenceObjectType,
                    status = c.Status,
                    xSchema = c.XSchema,
                    ySchema = c.YSchema,
                    comparisonId = c.ComparisonResultId
                })
                .ToList();

            var comparisonIds = rawResults.Select(r => r.comparisonId).Distinct().ToList();
            // Project name and comparison date are fetched in one joined query for only the
            // comparisons that appear in the 20 results.
            var projectLookup = m_Context.Comparisons
                .Where(c => comparisonIds.Contains(c.Id))
                .Join(m_Context.Projects,
                    c => c.ProjectId,
                    p => p.ProjectId,
                    (c, p) => new { c.Id, c.CreatedAt, c.ProjectId, ProjectName = p.Name })
                .ToDictionary(x => x.Id, x => new { x.ProjectId, x.ProjectName, x.CreatedAt });

            var results = rawResults.Select(r =>
            {
                // A comparison missing from the lookup leaves project null, so its project fields
                // and date serialize as null.
                projectLookup.TryGetValue(r.comparisonId, out var project);
                return new
                {
                    name = r.name,
                    differenceObjectType = r.differenceObjectType,
                    status = r.status,
                    xSchema = r.xSchema,
                    ySchema = r.ySchema,
                    projectId = project?.ProjectId,
                    projectName = project?.ProjectName,
                    comparisonDate = project?.CreatedAt.ToLocalTime().ToString("o"),
                    comparisonId = r.comparisonId
                };
            });

            return Json(results);
        }

        /// <summary>
        /// Returns the first difference in the comparison with this name whose X or Y schema
        /// matches, or null when there is none. Object type is not checked.
        /// </summary>
        private DifferenceRef FindDifference(int comparisonId, string name, string schema)
        {
            return m_Context.ComparisonModels
                .Where(c => c.ComparisonResultId == comparisonId && c.Name == name && (c.XSchema == schema || c.YSchema == schema))
                .Select(c => new DifferenceRef { DifferenceId = c.Id, Status = c.Status })
                .FirstOrDefault();
        }

        /// <summary>
        /// A named type, unlike an anonymous one, can be the return type of FindDifference. It
        /// carries just the row id and status.
        /// </summary>
        private sealed class DifferenceRef
        {
            public int DifferenceId { get; set; }
            public string Status { get; set; }
        }
    }
}
