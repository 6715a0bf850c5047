/*
 * Serves dispatched requests for connection dependencies and deletion, licence get and set,
 * snapshots, deployments, draft script text, scripts folders, data projects and their comparisons.
 * Each handler resolves its services from ctx.Scope, reads path values or a body from the
 * DispatchContext, does its work synchronously, and wraps the result in an already completed Task.
 * Lookups by id that find no row return null instead of throwing. Deletes of an absent id save
 * nothing and also return null. Payload shapes for deployments, data projects and comparisons come
 * from DeploymentPayload, DataProjectPayload and DataComparisonResultPayload.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using DraraVia.Controllers;
using DraraVia.Models;
using DraraVia.Presentation;
using DraraVia.Services;
using Scripting.Formatting;
using Utils;

namespace WebApplication1.Stdio;

public partial class StdioDispatcher
{
    /// <summary>
    /// Reports what references connection id: projects and data projects using it on either the X
    /// or the Y side, and pipelines with at least one stage on it, each listed as id and name.
    /// </summary>
    public Task<object?> ConnectionDependents(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var id = ctx.PathInt("id");
        var dependentProjects = context.Projects.Where(p => p.XConnectionId == id || p.YConnectionId == id)
            .Select(p => new { id = p.ProjectId, name = p.Name }).ToList();
        var dependentDataProjects = context.DataProjects.Where(p => p.XConnectionId == id || p.YConnectionId == id)
            .Select(p => new { id = p.DataProjectId, name = p.Name }).ToList();
        // Pipelines are found in two queries. Stage rows give pipeline ids, and Distinct keeps a
        // pipeline with three stages on this connection from appearing three times. Those ids then
        // filter Pipelines.
        var affectedPipelineIds = context.PipelineStages.Where(s => s.ConnectionDetailsId == id).Select(s => s.PipelineId).Distinct().ToList();
        var dependentPipelines = context.Pipelines.Where(p => affectedPipelineIds.Contains(p.PipelineId))
            .Select(p => new { id = p.PipelineId, name = p.Name }).ToList();
        return Task.FromResult<object?>(new
        {
            projectsDependingOnConnectionDetails = dependentProjects,
            dataProjectsDependingOnConnectionDetails = dependentDataProjects,
            pipelinesUsingConnectionDetails = dependentPipelines
        });
    }

    public Task<object?> ConnectionGet(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var id = ctx.PathInt("id");
        // Returns the entity itself, or null when no connection has this id.
        return Task.FromResult<object?>(context.ConnectionDetails.FirstOrDefault(c => c.Id == id));
    }

    public Task<object?> ConnectionDelete(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var id = ctx.PathInt("id");
        var cd = context.ConnectionDetails.FirstOrDefault(c => c.Id == id);
        // An unknown id is a silent no-op, and the handler returns null whether or not a row was
        // removed.
        if (cd != null)
        {
            context.ConnectionDetails.Remove(cd);
            context.SaveChanges();
        }
        return Task.FromResult<object?>(null);
    }

    public Task<object?> LicenceGet(DispatchContext ctx)
    {
        var service = ctx.Scope.GetRequiredService<ILicenceService>();
        return Task.FromResult<object?>(service.GetLicenceInfo());
    }

    public Task<object?> LicenceSet(DispatchContext ctx)
    {
        var service = ctx.Scope.GetRequiredService<ILicenceService>();
        var body = ctx.Body<JObject>();
        // A missing body or a missing licenceJwt key falls back to an empty string, which takes
        // the clearing branch below.
        var licenceJwt = (body?["licenceJwt"]?.Value<string>()) ?? "";
        // A blank or whitespace-only token removes the stored licence and reports the resulting
        // licence info.
        if (string.IsNullOrWhiteSpace(licenceJwt))
        {
            service.Clear();
            return Task.FromResult<object?>(service.GetLicenceInfo());
        }
        // The signature is checked before Save, so a token that fails verification never replaces
        // the stored one. The failure reaches the caller as an InvalidOperationException.
        if (!service.VerifySignature(licenceJwt))
            throw new InvalidOperationException("Invalid licence signature");
        service.Save(licenceJwt);
        return Task.FromResult<object?>(service.GetLicenceInfo());
    }

    // --- snapshots ---

    public Task<object?> SnapshotsList(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        // Only Active snapshots are listed. CreatedAt uses the "g" format, short date plus short
        // time in the current culture. A Cluster is built from each row's Catalog in the final
        // projection, after the row is read.
        return Task.FromResult<object?>(context.Snapshots.Where(s => s.Active)
            .Select(s => new { s.ConnectionDetailsId, s.Id, s.Name, CreatedAt = s.CreatedAt.ToString("g"), Cluster = new Cluster(s.Catalog) })
            .ToList());
    }

    public Task<object?> SnapshotObject(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        // AsNoTracking is used because the snapshot is only read here.
        var snapshot = context.Snapshots.AsNoTracking().FirstOrDefault(s => s.Id == ctx.PathInt("id"));
        if (snapshot == null) return Task.FromResult<object?>(null);

        // A pid that matches no project falls back to a new Project, so the script is produced
        // with that project's default scripting options.
        var project = context.Projects.FirstOrDefault(p => p.ProjectId == ctx.PathInt("pid")) ?? new Project();
        var options = project.GetScriptingOptions();

        // The object type is lowercased before use, so "Table" and "table" are passed on
        // identically.
        var typeOfObject = ctx.PathStr("type").ToLower();
        // uint.Parse throws on a non-numeric or negative oid such as "-1".
        var selectedObjectId = uint.Parse(ctx.PathStr("oid"));
        return Task.FromResult<object?>(new { script = SnapshotObjectScript(ctx.Scope, snapshot.Catalog, options, typeOfObject, selectedObjectId) });
    }

    public Task<object?> SnapshotGet(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        var snapshot = context.Snapshots.AsNoTracking().FirstOrDefault(x => x.Id == ctx.PathInt("id"));
        if (snapshot == null) return Task.FromResult<object?>(null);
        return Task.FromResult<object?>(new
        {
            snapshot.ConnectionDetailsId,
            snapshot.Id,
            snapshot.Name,
            CreatedAt = snapshot.CreatedAt.ToString("g"),
            Cluster = new Cluster(snapshot.Catalog)
        });
    }

    public Task<object?> SnapshotDelete(DispatchContext ctx)
    {
        var context = ctx.Scope.GetRequiredService<PgCompareContext>();
        // The row is loaded untracked, but Remove attaches it and marks it Deleted, so SaveChanges
        // still issues the delete.
        var snapshot = context.Snapshots.AsNoTracking().FirstOrDefault(s => s.Id == ctx.PathInt("id"));
        if (snapshot != null)
        {
            context.Snapshots.Remove(snapshot);
            context.SaveChanges();
        }
        return Task.FromResult<object?>(null);
    }

    // --- deployments ---

    public Task<object?> DeploymentsList(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        // ToList runs the query first, so DeploymentPayload is applied in memory to each
        // deployment and receives db for its own lookups.
        var deployments = db.Deployments.ToList().Select(d => (object)DeploymentPayload(d, db)).ToList();
        return Task.FromResult<object?>(deployments);
    }

    public Task<object?> DeploymentGet(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var deployment = db.Deployments.FirstOrDefault(x => x.Id == ctx.PathInt("id"));
        return Task.FromResult<object?>(deployment == null ? null : DeploymentPayload(deployment, db));
    }

    public Task<object?> DeploymentDelete(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var deployment = db.Deployments.FirstOrDefault(x => x.Id == ctx.PathInt("id"));
        if (deployment != null)
        {
            db.Deployments.Remove(deployment);
            db.SaveChanges();
        }
        return Task.FromResult<object?>(null);
    }

    public Task<object?> ScriptText(DispatchContext ctx)
    {
        var draftScriptService = ctx.Scope.GetRequiredService<IDraftScriptService>();
        var req = ctx.Body<ScriptTextOptions>();
        // The draft is fetched by DraftId. The selected change ids are joined with commas, so
        // included changes 3 and 7 become "3,7" before GetScriptText renders the text.
        FormattedScript formattedScript = draftScriptService.GetDraft(req.DraftId);
        var scriptResult = new ScriptResult
        {
            FormattedScript = formattedScript,
            IncludedChanges = string.Join(",", req.IncludedChanges)
        };
        return Task.FromResult<object?>(scriptResult.GetScriptText());
    }

    // --- scripts folders ---

    public Task<object?> ScriptsFolderGet(DispatchContext ctx)
    {
        var scriptsFolderService = ctx.Scope.GetRequiredService<IScriptsFolderService>();
        // Only the folder's full path is returned, not the directory object.
        return Task.FromResult<object?>(new ScriptsFolderResult(scriptsFolderService.GetScriptsFolder(ctx.PathInt("id")).FullName));
    }


    // --- data projects ---

    public Task<object?> DataProjectsList(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        // Sorting by Name happens in the query. Payload mapping happens afterwards in memory.
        var projects = db.DataProjects.OrderBy(p => p.Name).ToList().Select(p => (object)DataProjectPayload(p, db)).ToList();
        return Task.FromResult<object?>(projects);
    }

    public Task<object?> DataProjectGet(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var project = db.DataProjects.FirstOrDefault(p => p.DataProjectId == ctx.PathInt("id"));
        return Task.FromResult<object?>(project == null ? null : DataProjectPayload(project, db));
    }

    public Task<object?> DataProjectCreate(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var p = ctx.Body<DataProject>();
        if (p == null) return Task.FromResult<object?>(null);
        // CreatedAt is always stamped here in UTC, overwriting any value sent in the body.
        p.CreatedAt = DateTime.UtcNow;
        db.DataProjects.Add(p);
        db.SaveChanges();
        return Task.FromResult<object?>(DataProjectPayload(p, db));
    }

    public Task<object?> DataProjectUpdate(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var p = ctx.Body<DataProject>();
        var dataProjectId = ctx.PathInt("id");
        var project = db.DataProjects.FirstOrDefault(x => x.DataProjectId == dataProjectId);
        // The body's DataProjectId must equal the path id. A mismatch, a missing body or an
        // unknown project returns null and saves nothing.
        if (project == null || p == null || p.DataProjectId != dataProjectId)
            return Task.FromResult<object?>(null);
        // Only the fields assigned below are copied from the body. DataProjectId and CreatedAt
        // keep their stored values.
        project.XConnectionId = p.XConnectionId;
        project.YConnectionId = p.YConnectionId;
        project.Name = p.Name;
        project.Description = p.Description;
        project.XDatabaseToCompare = p.XDatabaseToCompare;
        project.XSchemaToCompare = p.XSchemaToCompare;
        project.YDatabaseToCompare = p.YDatabaseToCompare;
        project.YSchemaToCompare = p.YSchemaToCompare;
        project.SerializedTableConfigs = p.SerializedTableConfigs;
        // MaxParallelConnections is clamped to at least 1: a value of 0 or -4 becomes 1, while 8
        // stays 8.
        project.MaxParallelConnections = p.MaxParallelConnections < 1 ? 1 : p.MaxParallelConnections;
        // Update on the already tracked entity marks all of its properties modified, so every
        // column is written.
        db.DataProjects.Update(project);
        db.SaveChanges();
        return Task.FromResult<object?>(DataProjectPayload(project, db));
    }

    public Task<object?> DataProjectDelete(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var project = db.DataProjects.FirstOrDefault(p => p.DataProjectId == ctx.PathInt("id"));
        if (project != null)
        {
            db.DataProjects.Remove(project);
            db.SaveChanges();
        }
        return Task.FromResult<object?>(null);
    }

    // --- data comparisons ---

    public Task<object?> DataProjectComparisons(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var id = ctx.PathInt("id");
        // Comparisons are ordered newest first and materialized before DataComparisonResultPayload
        // maps each one.
        var list = db.DataComparisons.Where(c => c.DataProjectId == id)
            .OrderByDescending(c => c.CreatedAt)
            .ToList()
            .Select(DataComparisonResultPayload)
            .ToList();
        return Task.FromResult<object?>(list);
    }

    public Task<object?> DataProjectDraft(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var draftDataCompareOptionsService = ctx.Scope.GetRequiredService<IDraftDataCompareOptionsService>();
        // BuildDataCompareDraft creates the comparison and returns its id. The same
        // draftDataCompareOptionsService instance is then asked for that id's draft. That call
        // must come after the build, because the draft only exists once the build has run.
        var comparisonId = BuildDataCompareDraft(ctx.PathInt("id"), db,
            ctx.Scope.GetRequiredService<ISnapshotter>(),
            ctx.Scope.GetRequiredService<IDataComparisonCreator>(),
            draftDataCompareOptionsService);
        return Task.FromResult<object?>(new
        {
            comparisonId,
            degrees = draftDataCompareOptionsService.GetDraft(comparisonId)
        });
    }
}
