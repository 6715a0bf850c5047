/*
 * Builds the payloads and SQL text that the stdio dispatcher sends back to clients. It pages
 * stored data-row differences and turns selected differences into one transactional data-sync
 * script with a summary per table. It also strips identifier quotes, escapes CSV fields and
 * produces DDL through scripters resolved from a service provider. The rest shapes deployment,
 * data-project and data-comparison records into anonymous objects. The static methods query
 * through a PgCompareContext the caller passes in, while SnapshotConnectionId opens its own scope
 * from _sp.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.DependencyInjection;
using ScriptPlanning;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;

namespace WebApplication1.Stdio;

using Microsoft.AspNetCore.Mvc;
using DraraVia.Controllers;
using DraraVia.Models;

/// <summary>
/// Dispatches stdio protocol requests to the appropriate controller methods.
/// Bridges from simple method/path strings to strongly typed controller calls.
/// </summary>
public partial class StdioDispatcher
{
    // ─────────────────────────────────────────────────────────────────────────
    // Comparison detail helpers
    // ─────────────────────────────────────────────────────────────────────────

    /// <summary>Returns a paginated list of data-row difference entries.</summary>
    private static IEnumerable<object> GetDataRowDiffs(PgCompareContext db, int differenceId,
        string? status, int pageNum, int pageSize)
    {
        // The differenceId argument is matched against the parent DataComparisonModelId, so it
        // selects the difference rows of one compared table, not a single difference row.
        var query = db.DataComparisonDifferenceModels
            .Where(d => d.DataComparisonModelId == differenceId);
        // A null or empty status applies no status filter, so every difference row of the table is
        // paged.
        if (!string.IsNullOrEmpty(status))
            query = query.Where(d => d.Status == status);

        // Ordering by Id keeps pages stable, and pageNum is zero-based: pageNum 2 with pageSize 50
        // skips 100 rows and returns rows 101 to 150. ToList runs the query before the Select, so
        // JSON deserialization happens in memory, and only when the caller enumerates the result.
        return query
            .OrderBy(d => d.Id)
            .Skip(pageNum * pageSize)
            .Take(pageSize)
            .ToList()
            .Select(r =>
            {
                // Each row stores its column differences as JSON, read back with the model's own
                // serializer settings. If deserialization yields null, the row! dereference throws
                // when ColumnDifferences is read.
                var row = Newtonsoft.Json.JsonConvert.DeserializeObject<DataCompare.DataRowDifference>(
                    r.SerializedComparison, DataComparisonDifferenceModel.SerializationSettings);
                // The column values are cast to object? so the payload keeps whatever runtime type
                // each value has, and Diff is null when a column has no DataDiffStatus.
                return new
                {
                    Id     = r.Id,
                    Status = r.Status,
                    Cols   = row!.ColumnDifferences.Select(d => new
                    {
                        XValue = (object?)d.XValue,
                        YValue = (object?)d.YValue,
                        Diff   = d.DataDiffStatus?.DisplayName,
                    }),
                };
            });
    }


    // ─────────────────────────────────────────────────────────────────────────
    // Data Script Generation
    // ─────────────────────────────────────────────────────────────────────────

    /// <summary>Generates a transactional SQL script for selected data-comparison rows.</summary>
    private static (string script, List<object> tableSummaries) GenerateDataScript(
        PgCompareContext db, DataScripting.DataScriptRequest request)
    {
        // One planner is shared by all tables, and each table adds one SQL block to sections; the
        // blocks are wrapped in a single transaction only after the loop.
        var planner         = new DataScripting.DataScriptPlanner();
        var sections        = new List<string>();
        var tableSummaries  = new List<object>();

        // Load all data-comparison tables for this result
        var models = db.DataComparisonModels
            .Where(m => m.DataComparisonResultId == request.DataComparisonResultId)
            .ToList();

        // No ordering is applied to the models, so section and summary order follows the order the
        // query returns.
        foreach (var model in models)
        {
            // An empty SelectedTableIds list means every table of the result is scripted;
            // otherwise only the listed model ids are.
            if (request.SelectedTableIds.Count > 0 && !request.SelectedTableIds.Contains(model.Id))
                continue;

            // A table whose stored comparison deserializes to null is skipped completely, with no
            // SQL section and no summary entry.
            var comparison = Newtonsoft.Json.JsonConvert.DeserializeObject<DataCompare.DataComparison>(
                model.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
            if (comparison == null) continue;

            // Build schema / table context
            // Source table resides on the source side; destination table on the destination side.
            // Forward = X is source, Y is destination.  Reverse = Y is source, X is destination.
            string schemaName = request.Direction == DataScripting.ScriptDirection.Forward
                ? model.YSchema ?? model.XSchema ?? "public"
                : model.XSchema ?? "public";

            // Column names and types come only from the X side of each pair, with quotes removed;
            // a missing X column gives an empty name and type, and null PairedColumns gives an
            // empty list.
            var columns = comparison.PairedColumns
                ?.Select(p => new DataScripting.ColumnDescriptor
                {
                    Name     = DataScriptStripQuotes(p.XColumn?.Name ?? ""),
                    DataType = p.XColumn?.DataType ?? "",
                })
                .ToList() ?? new List<DataScripting.ColumnDescriptor>();

            // SchemaName is the destination-side schema picked above: Forward prefers YSchema,
            // then XSchema, then "public"; Reverse uses XSchema or "public". Key columns come from
            // the X sort columns, also unquoted.
            var ctx = new DataScripting.DataScriptTableContext
            {
                SchemaName     = schemaName,
                TableName      = model.Name ?? "",
                Columns        = columns,
                KeyColumnNames = comparison.XSortColumns?.Select(DataScriptStripQuotes).ToList() ?? new List<string>(),
            };

            // Fetch difference rows for this table
            var statuses = new List<string>();
            // Statuses are mapped to operations by direction. In Forward, rows only in X become
            // inserts and rows only in Y become deletes; Reverse swaps the two. "Different" is
            // always an update. With every Include flag false the list is empty and no rows are
            // fetched.
            if (request.Direction == DataScripting.ScriptDirection.Forward)
            {
                if (request.IncludeInserts)  statuses.Add("Only in X");
                if (request.IncludeUpdates)  statuses.Add("Different");
                if (request.IncludeDeletes)  statuses.Add("Only in Y");
            }
            else
            {
                if (request.IncludeInserts)  statuses.Add("Only in Y");
                if (request.IncludeUpdates)  statuses.Add("Different");
                if (request.IncludeDeletes)  statuses.Add("Only in X");
            }

            // Rows with a null status are excluded, and the status list is matched inside the
            // database query.
            var query = db.DataComparisonDifferenceModels
                .Where(d => d.DataComparisonModelId == model.Id && d.Status != null && statuses.Contains(d.Status!));

            // A table with no entry in SelectedRowIdsPerTable, or with an empty id list, keeps
            // every row of the chosen statuses; otherwise only the listed difference ids remain.
            if (request.SelectedRowIdsPerTable != null &&
                request.SelectedRowIdsPerTable.TryGetValue(model.Id, out var perTableIds) &&
                perTableIds.Count > 0)
            {
                query = query.Where(d => perTableIds.Contains(d.Id));
            }

            // Rows are ordered by Id and loaded before their JSON is deserialized into (Id, row)
            // pairs; the ! operator lets a null deserialization result pass through to the
            // planner.
            var differences = query.OrderBy(d => d.Id).ToList()
                .Select(d => (d.Id,
                        Newtonsoft.Json.JsonConvert.DeserializeObject<DataCompare.DataRowDifference>(
                            d.SerializedComparison, DataComparisonDifferenceModel.SerializationSettings)!))
                .ToList();

            // The Include flags are passed again, so the planner receives them together with rows
            // already filtered by status.
            var sql = planner.GenerateTableScript(ctx, differences, request.Direction,
                request.IncludeInserts, request.IncludeUpdates, request.IncludeDeletes);

            // Per-table row counts for UI summary
            var stats = comparison.Statistics;
            // Summary counts come from the stored comparison statistics, not from the rows fetched
            // above, so row selection and Include flags do not change them. With OnlyInX 5,
            // OnlyInY 2 and Different 3, Forward reports 5 inserts, 3 updates and 2 deletes, and
            // Reverse reports 2 inserts, 3 updates and 5 deletes. Missing statistics give zeros.
            int tInserts = request.Direction == DataScripting.ScriptDirection.Forward
                ? (stats?.OnlyInX ?? 0)
                : (stats?.OnlyInY ?? 0);
            int tUpdates = stats?.Different ?? 0;
            int tDeletes = request.Direction == DataScripting.ScriptDirection.Forward
                ? (stats?.OnlyInY ?? 0)
                : (stats?.OnlyInX ?? 0);
            tableSummaries.Add(new
            {
                dataComparisonModelId = model.Id,
                schemaName            = schemaName,
                tableName             = model.Name,
                inserts               = tInserts,
                updates               = tUpdates,
                deletes               = tDeletes,
            });

            // Each block starts with a SQL comment carrying the model id, which tags the section
            // without changing what the script executes.
            sections.Add($"-- ##section:{model.Id}\n" + sql);
        }

        // The transaction wrapper receives every section in loop order; when no table qualifies,
        // it receives an empty list.
        var combined = planner.WrapInTransaction(sections);
        return (combined, tableSummaries);
    }

    /// <summary>
    /// Removes the outer double quotes and turns each doubled inner quote back into one, so "a""b"
    /// becomes a"b. Names that are not wrapped in quotes, including a lone quote character, are
    /// returned unchanged.
    /// </summary>
    private static string DataScriptStripQuotes(string name)
    {
        if (name.Length >= 2 && name[0] == '"' && name[^1] == '"')
            return name[1..^1].Replace("\"\"", "\"");
        return name;
    }


    // ─────────────────────────────────────────────────────────────────────────
    // Data Export helpers
    // ─────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Strips surrounding double-quotes from a PostgreSQL identifier that was
    /// persisted as a quoted name (e.g. "\"MyTable\"" → "MyTable").
    /// </summary>
    private static string DataExportStripQuotes(string? s)
    {
        // Unlike DataScriptStripQuotes, doubled inner quotes are left as they are, and a null
        // input gives an empty string.
        if (s != null && s.Length >= 2 && s[0] == '"' && s[^1] == '"')
            return s[1..^1];
        return s ?? "";
    }

    /// <summary>
    /// CSV field: wraps in double-quotes and escapes embedded double-quotes
    /// when the value contains commas, double-quotes, or line-feed characters;
    /// otherwise returns the value unchanged. Null becomes an empty string.
    /// </summary>
    private static string CsvEscape(string? value)
    {
        if (value == null) return "";
        // Only a comma, a double quote or a line feed triggers quoting; inner quotes are doubled,
        // so a"b becomes "a""b". A value containing only a carriage return is returned unquoted.
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n'))
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        return value;
    }

    // ── DDL generation helpers ────────────────────────────────────────────────

    /// <summary>
    /// Calls <paramref name="creator"/>.CreateChangeScript and formats the result.
    /// Returns string.Empty when <paramref name="obj"/> is null.
    /// </summary>
    private static string CreateScript(
        ICreateScriptCreator creator,
        IScriptFormatter formatter,
        ScriptingOptions opts,
        DatabaseObjects.INameable? obj)
    {
        // A null object short-circuits before the creator is called, and the creator's output is
        // always passed through the formatter.
        if (obj is null) return string.Empty;
        return formatter.Format(creator.CreateChangeScript(opts, obj));
    }


    /// <summary>Builds the full deployment payload sent to clients.</summary>
    private static object DeploymentPayload(Deployment d, PgCompareContext db)
    {
        // Find returns null when no comparison has that id, and the after-deploy comparison is
        // looked up only when its id is set; both may reach ComparisonResultPayload as null.
        var beforeComp = db.Comparisons.Find(d.ComparisonBeforeDeployId);
        var afterComp  = d.ReComparisonAfterDeployId.HasValue
            ? db.Comparisons.Find(d.ReComparisonAfterDeployId) : null;
        // executedSuccessfully is true only for DeploymentStatus.Success, jobId repeats the
        // deployment id, and createdAt uses the culture-dependent general short date/time format.
        return new
        {
            id           = d.Id,
            projectId    = d.ProjectId,
            deployment   = new
            {
                scriptText              = d.ScriptText,
                executedSuccessfully    = d.DeploymentResult == DeploymentStatus.Success,
                jobId                   = d.Id,
                errorMessage            = d.ErrorMessage,
                targetName              = d.TargetName,
                databaseName            = d.DatabaseName,
                numChanges              = d.NumChanges,
                createdAt               = d.CreatedAt.ToString("g"),
                projectId               = d.ProjectId,
                comparisonBeforeDeployId = d.ComparisonBeforeDeployId,
                reComparisonAfterDeployId = d.ReComparisonAfterDeployId,
            },
            comparisonBefore = ComparisonResultPayload(beforeComp),
            comparisonAfter  = ComparisonResultPayload(afterComp),
        };
    }

    /// <summary>The connection a comparison's snapshot was taken from (0 for a file); null without a snapshot.</summary>
    private int? SnapshotConnectionId(int? snapshotId)
    {
        // A null snapshot id returns null without opening a scope. Otherwise a short-lived scope
        // supplies its own context, which is disposed when the method returns.
        if (!snapshotId.HasValue) return null;
        using var scope = _sp.CreateScope();
        // Projecting to int? makes FirstOrDefault return null for an unknown snapshot id, which
        // keeps it distinct from a connection id of 0.
        return scope.ServiceProvider.GetRequiredService<PgCompareContext>().Snapshots
            .Where(s => s.Id == snapshotId.Value).Select(s => (int?)s.ConnectionDetailsId).FirstOrDefault();
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Script-view endpoint helpers
    // ─────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Generates DDL for a single snapshot object identified by its OID.
    /// Delegates to the appropriate C# controller scripter.
    /// Returns string.Empty when the object type is unknown.
    /// </summary>
    private static string? SnapshotObjectScript(
        IServiceProvider sp,
        Catalogs.PgCatalog catalog,
        Scripting.Statements.Create.Table.ScriptingOptions opts,
        string objectType,
        uint objectId)
    {
        // Matching is exact and case-sensitive on the type names, and "function" and "procedure"
        // share one scripter. Some scripters also take the scripting options and others only the
        // catalog and OID. Each call resolves its scripter from sp, and an unrecognised type
        // yields string.Empty.
        return objectType switch
        {
            "database"                  => sp.GetRequiredService<ICreateDatabaseScripter>()
                                               .GetScript(catalog, objectId),
            "table"                     => sp.GetRequiredService<ICreateTableScripter>()
                                               .GetScript(catalog, opts, objectId),
            "view"                      => sp.GetRequiredService<ICreateViewScripter>()
                                               .GetScript(catalog, objectId),
            "trigger"                   => sp.GetRequiredService<ICreateTriggerScripter>()
                                               .GetScript(catalog, objectId),
            "function" or "procedure"   => sp.GetRequiredService<ICreateFunctionScripter>()
                                               .GetScript(catalog, opts, objectId),
            "role"                      => sp.GetRequiredService<ICreateUserScripter>()
                                               .GetScript(catalog, objectId),
            "index"                     => sp.GetRequiredService<ICreateIndexScripter>()
                                               .GetScript(catalog, opts, objectId),
            "schema"                    => sp.GetRequiredService<ICreateSchemaScripter>()
                                               .GetScript(catalog, opts, objectId),
            "composite type"            => sp.GetRequiredService<ICreateCompositeTypeScripter>()
                                               .GetScript(catalog, opts, objectId),
            "domain"                    => sp.GetRequiredService<ICreateDomainScripter>()
                                               .GetScript(catalog, opts, objectId),
            "materialized view"         => sp.GetRequiredService<ICreateMaterializedViewScripter>()
                                               .GetScript(catalog, opts, objectId),
            "extension"                 => sp.GetRequiredService<ICreateExtensionScripter>()
                                               .GetScript(catalog, objectId),
            "access method"             => sp.GetRequiredService<ICreateAccessMethodScripter>()
                                               .GetScript(catalog, objectId),
            "cast"                      => sp.GetRequiredService<ICreateCastScripter>()
                                               .GetScript(catalog, objectId),
            "conversion"                => sp.GetRequiredService<ICreateConversionScripter>()
                                               .GetScript(catalog, objectId),
            "event trigger"             => sp.GetRequiredService<ICreateEventTriggerScripter>()
                                               .GetScript(catalog, objectId),
            "foreign data wrapper"      => sp.GetRequiredService<ICreateForeignDataWrapperScripter>()
                                               .GetScript(catalog, objectId),
            "operator family"           => sp.GetRequiredService<ICreateOperatorFamilyScripter>()
                                               .GetScript(catalog, objectId),
            "tablespace"                => sp.GetRequiredService<ICreateTablespaceScripter>()
                                               .GetScript(catalog, opts, objectId),
            "server"                    => sp.GetRequiredService<ICreateServerScripter>()
                                               .GetScript(catalog, opts, objectId),
            "text search parser"        => sp.GetRequiredService<ICreateTextSearchParser>()
                                               .GetScript(catalog, objectId),
            "text search template"      => sp.GetRequiredService<ICreateTextSearchTemplateScripter>()
                                               .GetScript(catalog, objectId),
            "text search configuration" => sp.GetRequiredService<ICreateTextSearchConfigurationScripter>()
                                               .GetScript(catalog, objectId),
            "text search dictionary"    => sp.GetRequiredService<ICreateTextSearchDictionaryScripter>()
                                               .GetScript(catalog, objectId),
            "user mapping"              => sp.GetRequiredService<ICreateUserMappingScripter>()
                                               .GetScript(catalog, objectId),
            "publication"               => sp.GetRequiredService<ICreatePublicationScripter>()
                                               .GetScript(catalog, objectId),
            "subscription"              => sp.GetRequiredService<ICreateSubscriptionScripter>()
                                               .GetScript(catalog, objectId),
            "statistics"                => sp.GetRequiredService<ICreateStatisticsScripter>()
                                               .GetScript(catalog, objectId),
            "policy"                    => sp.GetRequiredService<ICreatePolicyScripter>()
                                               .GetScript(catalog, objectId),
            "enum"                      => sp.GetRequiredService<ICreateEnumScripter>()
                                               .GetScript(catalog, opts, objectId),
            "collation"                 => sp.GetRequiredService<ICreateCollationScripter>()
                                               .GetScript(catalog, objectId),
            "sequence"                  => sp.GetRequiredService<ICreateSequenceScripter>()
                                               .GetScript(catalog, opts, objectId),
            "operator"                  => sp.GetRequiredService<ICreateOperatorScripter>()
                                               .GetScript(catalog, objectId),
            "foreign table"             => sp.GetRequiredService<ICreateForeignTableScripter>()
                                               .GetScript(catalog, opts, objectId),
            _                           => string.Empty
        };
    }


    /// <summary>Builds the DataProject light payload with its latest finished comparison.</summary>
    private static object DataProjectPayload(DataProject project, PgCompareContext db)
    {
        // Only finished comparisons are loaded, newest first, and the first one supplies both
        // lastModified and lastComparisonStatus. With none, the project's own CreatedAt and a null
        // status are used.
        var displayComparisons = db.DataComparisons
            .Where(c => c.DataProjectId == project.DataProjectId && !c.InProgress)
            .OrderByDescending(c => c.CreatedAt)
            .ToList();
        var lastModified = displayComparisons.Count > 0
            ? displayComparisons[0].CreatedAt
            : project.CreatedAt;
        // Each connection name is looked up by id with its own query, and a missing connection
        // gives an empty name.
        return new
        {
            name                    = project.Name,
            description             = project.Description,
            dataProjectId           = project.DataProjectId,
            xConnectionId           = project.XConnectionId,
            xDatabaseToCompare      = project.XDatabaseToCompare,
            xSchemaToCompare        = project.XSchemaToCompare,
            yConnectionId           = project.YConnectionId,
            yDatabaseToCompare      = project.YDatabaseToCompare,
            ySchemaToCompare        = project.YSchemaToCompare,
            serializedTableConfigs  = project.SerializedTableConfigs,
            maxParallelConnections  = project.MaxParallelConnections,
            lastModified,
            lastComparisonStatus    = displayComparisons.Count > 0 ? displayComparisons[0].Status : null,
            xConnectionName         = db.ConnectionDetails.FirstOrDefault(c => c.Id == project.XConnectionId)?.Name ?? string.Empty,
            yConnectionName         = db.ConnectionDetails.FirstOrDefault(c => c.Id == project.YConnectionId)?.Name ?? string.Empty,
        };
    }

    /// <summary>Extended comparison result payload for data comparison results.</summary>
    private static object? DataComparisonResultPayload(DataComparisonResult? c)
    {
        // A null result maps to a null payload. createdAt is converted to local time and written
        // in the round-trip "o" format, unlike the deployment payload's "g" format.
        if (c == null) return null;
        return new
        {
            id                     = c.Id,
            createdAt              = c.CreatedAt.ToLocalTime().ToString("o"),
            status                 = c.Status,
            dataProjectId          = c.DataProjectId,
            isSingleSchemaComparison = c.IsSingleSchemaComparison,
            xDatabaseName          = c.XDatabaseName,
            xSchemaName            = c.XSchemaName,
            yDatabaseName          = c.YDatabaseName,
            ySchemaName            = c.YSchemaName,
            inProgress             = c.InProgress,
            duration               = c.Duration,
            isStarred              = c.IsStarred,
            note                   = c.Note,
        };
    }
}
