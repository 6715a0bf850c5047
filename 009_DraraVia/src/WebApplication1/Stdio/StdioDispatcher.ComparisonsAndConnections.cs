/*
 * Handles dispatched requests for saved comparisons and for database connection details. Each
 * handler resolves its services from the request scope, usually reads an id from the path, and
 * returns an already completed Task holding an anonymous result object, an entity or null. The
 * work itself runs synchronously. Lookups by id return null when no matching row exists, while the
 * comparison edits persist through the shared context's SaveChanges. Connection handlers either
 * load stored details by id or take unsaved details straight from the request body.
 */
using System.Data.Common;

namespace WebApplication1.Stdio;

public partial class StdioDispatcher
{
    internal Task<object?> ComparisonStatistics(DispatchContext ctx)
    {
        // Builds statistics from separate queries against one context: the comparison's duration,
        // per-status counts, per-type-and-status counts and a total row count. An id with no
        // comparison gives a default duration and empty groupings rather than null.
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        int id = ctx.PathInt("id");
        var duration = db.Comparisons.Where(c => c.Id == id)
            .Select(c => c.Duration).SingleOrDefault();
        var counts = db.ComparisonModels.Where(c => c.ComparisonResultId == id)
            .GroupBy(c => c.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() }).ToList();
        // Groups on the type and status pair. For example, two Table rows and one View row, all
        // with the same status, give two entries, with counts 2 and 1.
        var byTypeStatus = db.ComparisonModels.Where(c => c.ComparisonResultId == id)
            .GroupBy(c => new { c.DifferenceObjectType, c.Status })
            .Select(g => new { ObjectType = g.Key.DifferenceObjectType, g.Key.Status, Count = g.Count() })
            .ToList();
        // The total is counted again here as its own query instead of summing statusCounts.
        return Task.FromResult<object?>(new {
            comparisonId = id, duration,
            totalObjectCount = db.ComparisonModels.Count(c => c.ComparisonResultId == id),
            statusCounts = counts,
            byTypeStatus,
        });
    }

    internal Task<object?> GenerateReport(DispatchContext ctx)
    {
        // Report generation is left entirely to the comparison service, and this handler always
        // answers null.
        ctx.Scope.GetRequiredService<DraraVia.Services.IComparisonService>()
            .GenerateReport(ctx.PathInt("cid"), ctx.Body<DraraVia.Models.CsvOptions>());
        return Task.FromResult<object?>(null);
    }

    internal Task<object?> ComparisonGet(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var comparison = db.Comparisons.FirstOrDefault(x => x.Id == ctx.PathInt("id"));
        if (comparison is null) return Task.FromResult<object?>(null);
        return Task.FromResult<object?>(new {
            comparison.Id, createdAt = comparison.CreatedAt.ToLocalTime().ToString("o"),
            comparison.Status, xSnapshotId = comparison.XSnapshotId,
            ySnapshotId = comparison.YSnapshotId,
            xConnectionId = SnapshotConnectionId(comparison.XSnapshotId),
            yConnectionId = SnapshotConnectionId(comparison.YSnapshotId),
            comparison.ProjectId, comparison.InProgress, comparison.IsSingleSchemaComparison,
            comparison.XSchemaName, comparison.XDatabaseName, comparison.YSchemaName,
            comparison.YDatabaseName, comparison.Duration, comparison.ComparisonOptions,
            comparison.IsStarred, comparison.Note,
        });
    }

    internal Task<object?> ComparisonsList(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        // The ComparisonListProjection: adds the source types, file paths and deploy scripts
        // of the submitted options.
        var projection = new ComparisonListProjection
        {
            pipelineOwned = db.PipelineRunSteps
                .Where(s => s.ComparisonResultId != null)
                .Select(s => s.ComparisonResultId!.Value)
                .ToList(),
            snapshotConnections = db.Snapshots
                .ToDictionary(s => s.Id, s => s.ConnectionDetailsId)
        };

        // Only active comparisons without a project are listed, newest first. The database filters
        // and sorts before AsEnumerable, and the projection's methods then run in memory on the
        // ordered rows.
        var result = db.Comparisons.Where(c => c.ProjectId == null && c.Active)
            .OrderByDescending(c => c.CreatedAt)
            .AsEnumerable()
            .Where(projection.IsNotPipelineOwned)
            .Select(projection.ToComparisonListItem)
            .ToList();
        return Task.FromResult<object?>(result);
    }

    internal Task<object?> ComparisonDelete(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var comparison = db.Comparisons.FirstOrDefault(x => x.Id == ctx.PathInt("id"));
        // Marks the row inactive instead of removing it, so ComparisonsList's Active filter hides
        // it while the row stays in the table. An unknown id does nothing.
        if (comparison is not null) { comparison.Active = false; db.SaveChanges(); }
        return Task.FromResult<object?>(null);
    }

    internal Task<object?> ComparisonStar(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var dto = ctx.Body<DraraVia.Dto.StarDto>();
        // Find can return an entity the context already tracks without querying again.
        var comparison = db.Comparisons.Find(ctx.PathInt("id"));
        if (comparison is not null) { comparison.IsStarred = dto.IsStarred; db.SaveChanges(); }
        return Task.FromResult<object?>(null);
    }

    internal Task<object?> ComparisonNote(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var dto = ctx.Body<DraraVia.Dto.NoteDto>();
        var comparison = db.Comparisons.Find(ctx.PathInt("id"));
        if (comparison is not null) {
            // A missing, empty or whitespace-only note clears the field to null. Any other note is
            // stored trimmed, so "  ok " becomes "ok".
            comparison.Note = string.IsNullOrWhiteSpace(dto?.Note) ? null : dto!.Note!.Trim();
            db.SaveChanges();
        }
        return Task.FromResult<object?>(null);
    }

    internal Task<object?> ConnectionsDetect(DispatchContext ctx) =>
        Task.FromResult<object?>(ctx.Scope.GetRequiredService<DraraVia.Services.IPgEnvironmentDetector>().Detect());
    internal Task<object?> ConnectionsList(DispatchContext ctx) =>
        Task.FromResult<object?>(DraraVia.Services.VisibleConnections.List(ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>()));

    internal Task<object?> ConnectionTest(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var connectionDetails = db.ConnectionDetails.FirstOrDefault(c => c.Id == ctx.PathInt("id"));
        if (connectionDetails is null) return Task.FromResult<object?>(null);
        // The tester's result is reduced to a success flag and an error message.
        var result = ctx.Scope.GetRequiredService<DraraVia.Services.IConnectionTester>().TestConnection(connectionDetails);
        return Task.FromResult<object?>(new { success = result.TestSuccessful, error = result.ErrorMessage });
    }

    internal Task<object?> ConnectionDatabases(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var connectionDetails = db.ConnectionDetails.FirstOrDefault(c => c.Id == ctx.PathInt("id"));
        if (connectionDetails is null) return Task.FromResult<object?>(null);
        var result = ctx.Scope.GetRequiredService<DraraVia.Services.IDatabaseListGetter>().GetDatabaseList(connectionDetails);
        return Task.FromResult<object?>(new { Databases = result.Databases, Error = result.ErrorMessage });
    }

    internal Task<object?> ConnectionDatabaseObjectCounts(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var connectionDetails = db.ConnectionDetails.FirstOrDefault(c => c.Id == ctx.PathInt("id"));
        if (connectionDetails is null) return Task.FromResult<object?>(null);
        // The object counts are wrapped under a "counts" key.
        return Task.FromResult<object?>(new { counts = ctx.Scope.GetRequiredService<DraraVia.Services.IDatabaseListGetter>().GetDatabaseObjectCounts(connectionDetails) });
    }

    internal Task<object?> ConnectionSchemas(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var connectionDetails = db.ConnectionDetails.FirstOrDefault(c => c.Id == ctx.PathInt("id"));
        if (connectionDetails is null) return Task.FromResult<object?>(null);
        // The database whose schemas are listed comes from the path, not from the stored details.
        var result = ctx.Scope.GetRequiredService<DraraVia.Services.ISchemaListGetter>().GetSchemaList(connectionDetails, ctx.PathStr("dbName"));
        return Task.FromResult<object?>(new { Schemas = result.Schemas, ObjectCounts = result.ObjectCounts, Error = result.ErrorMessage });
    }

    internal Task<object?> ConnectionCreateDatabase(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var connectionDetails = db.ConnectionDetails.FirstOrDefault(c => c.Id == ctx.PathInt("id"));
        if (connectionDetails is null) return Task.FromResult<object?>(null);

        var req = ctx.Body<DraraVia.Controllers.CreateDatabaseRequest>();
        // A missing body or name becomes an empty string, which the length check below rejects.
        var name = (req?.DatabaseName ?? "").Trim();
        // Names that are empty after trimming, longer than 63 characters, or that contain a NUL
        // character throw before any connection opens.
        if (name.Length == 0 || name.Length > 63 || name.Contains('\0'))
            throw new InvalidOperationException("Invalid database name");
        // The name becomes a quoted identifier, with each embedded quote doubled, because CREATE
        // DATABASE cannot take a bound parameter. For example, my"db becomes "my""db".
        var safeName = "\"" + name.Replace("\"", "\"\"") + "\"";
        try
        {
            // Connects using a connection string built with "postgres" passed in, rather than the
            // stored Database value.
            using var conn = new Npgsql.NpgsqlConnection(connectionDetails.ToConnectionString("postgres"));
            conn.Open();
            using var command = new Npgsql.NpgsqlCommand($"CREATE DATABASE {safeName}", conn);
            command.ExecuteNonQuery();
            return Task.FromResult<object?>(new { DatabaseName = name });
        }
        catch (Exception ex)
        {
            return Task.FromResult<object?>(new { error = ex.Message });
        }
    }

    internal Task<object?> ConnectionTestUnsaved(DispatchContext ctx)
    {
        // Uses details posted in the body without reading or writing the context, so nothing is
        // saved.
        var connectionDetails = ctx.Body<DraraVia.Models.ConnectionDetails>();
        var result = ctx.Scope.GetRequiredService<DraraVia.Services.IConnectionTester>().TestConnection(connectionDetails);
        return Task.FromResult<object?>(new { success = result.TestSuccessful, error = result.ErrorMessage });
    }

    internal Task<object?> ConnectionDatabasesUnsaved(DispatchContext ctx)
    {
        var connectionDetails = ctx.Body<DraraVia.Models.ConnectionDetails>();
        var result = ctx.Scope.GetRequiredService<DraraVia.Services.IDatabaseListGetter>().GetDatabaseList(connectionDetails);
        return Task.FromResult<object?>(new { Databases = result.Databases, Error = result.ErrorMessage });
    }

    internal Task<object?> ConnectionCreate(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var connectionDetails = ctx.Body<DraraVia.Models.ConnectionDetails>();
        // A body that does not deserialize into details is rejected before anything is added.
        if (connectionDetails == null) throw new InvalidOperationException("Invalid request");
        db.ConnectionDetails.Add(connectionDetails);
        db.SaveChanges();
        // Returns the entity that was just added, as it stands after SaveChanges.
        return Task.FromResult<object?>(connectionDetails);
    }

    internal Task<object?> ConnectionUpdate(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<DraraVia.Models.PgCompareContext>();
        var connectionDetails = ctx.Body<DraraVia.Models.ConnectionDetails>();
        int id = ctx.PathInt("id");
        var existing = db.ConnectionDetails.FirstOrDefault(c => c.Id == id);
        if (existing is null) return Task.FromResult<object?>(null);
        // Only these seven fields are copied, and whatever the body holds for them, null included,
        // replaces the stored value. All other columns keep their stored values.
        existing.Name = connectionDetails.Name;
        existing.Host = connectionDetails.Host;
        existing.Database = connectionDetails.Database;
        existing.Username = connectionDetails.Username;
        existing.Password = connectionDetails.Password;
        existing.Port = connectionDetails.Port;
        existing.CertFile = connectionDetails.CertFile;
        db.ConnectionDetails.Update(existing);
        db.SaveChanges();
        return Task.FromResult<object?>(existing);
    }
}
