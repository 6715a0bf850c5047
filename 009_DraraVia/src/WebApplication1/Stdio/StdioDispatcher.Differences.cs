/*
 * Serves the difference-level requests of the stdio dispatcher. Each handler takes a
 * DispatchContext, resolves its services from ctx.Scope, reads ids from the path and works on the
 * ComparisonModels rows of PgCompareContext. A row's SerializedComparison JSON is turned back into
 * a comparison through ComparisonDto with ComparisonModel.SerializationSettings and ToComparison.
 * That comparison is what IComparisonService, IChangeScriptCreator and ICreateScriptCreator work
 * on. Every handler does its work synchronously and hands back an already completed Task holding
 * an anonymous object, a script string or null.
 */
using Catalogs;
using Comparing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using DraraVia.Controllers;
using DraraVia.Dto;
using DraraVia.Models;
using DraraVia.Services;
using Scripting.Formatting;
using ScriptPlanning;
using Scripting.Statements.Create.Table;

namespace WebApplication1.Stdio;

public partial class StdioDispatcher
{
    /// <summary>
    /// Returns the differences of comparison id whose row Id is greater than sinceId: for example,
    /// sinceId 40 gives only the rows with Id 41 and above.
    /// </summary>
    private static Task<object> ComparisonDifferencesSince(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var comparisonService = ctx.Scope.GetRequiredService<IComparisonService>();
        var id = ctx.PathInt("id");
        var sinceId = ctx.PathInt("sinceId");

        // ToList runs the query here, so the projection below works on rows already in memory.
        var rows = db.ComparisonModels
            .Where(c => c.ComparisonResultId == id && c.Id > sinceId)
            .Select(c => new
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
            })
            .ToList();

        return Task.FromResult<object>(new
        {
            id,
            items = rows.Select(c =>
            {
                var comparison = JsonConvert
                    .DeserializeObject<ComparisonDto>(c.SerializedComparison, ComparisonModel.SerializationSettings)!
                    .ToComparison();
                // Children are worked out for every row, but only rows whose Status is exactly
                // "Different" carry them; every other row sends null.
                var children = comparisonService.GetChildren(comparison);
                return (object)new
                {
                    // The keys i, t, n, xs, ys and s match those of ComparisonDifferences, with x,
                    // y and children added.
                    i = c.Id,
                    t = c.DifferenceObjectType,
                    n = c.Name,
                    xs = c.XSchema,
                    ys = c.YSchema,
                    s = c.Status,
                    x = c.X,
                    y = c.Y,
                    children = c.Status == "Different" ? children : null
                };
            })
        });
    }

    // No controller action holds this: the difference's row as its neighbours give it
    // (/differences, /differences/{sinceId}) with its property and sub-object differences (/children).
    private static Task<object> DifferenceDetails(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var comparisonService = ctx.Scope.GetRequiredService<IComparisonService>();
        var cid = ctx.PathInt("cid");
        var did = ctx.PathInt("did");

        // Both the difference id and its comparison id must match, so a difference id that belongs
        // to another comparison gives a null result.
        var model = db.ComparisonModels.FirstOrDefault(c => c.Id == did && c.ComparisonResultId == cid);
        if (model == null)
        {
            return Task.FromResult<object>(null!);
        }

        var comparison = JsonConvert
            .DeserializeObject<ComparisonDto>(model.SerializedComparison, ComparisonModel.SerializationSettings)!
            .ToComparison();
        return Task.FromResult<object>(new
        {
            id = model.Id,
            name = model.Name,
            objectType = model.DifferenceObjectType,
            xSchema = model.XSchema,
            ySchema = model.YSchema,
            status = model.Status,
            x = model.X,
            y = model.Y,
            children = comparisonService.GetChildren(comparison)
        });
    }

    private static Task<object> DifferenceChange(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var changeScriptCreator = ctx.Scope.GetRequiredService<IChangeScriptCreator>();
        var scriptFormatter = ctx.Scope.GetRequiredService<IScriptFormatter>();
        var cid = ctx.PathInt("cid");
        var did = ctx.PathInt("did");

        // This is the same lookup as DifferenceDetails, and a missing row gives a null result.
        var model = db.ComparisonModels.FirstOrDefault(c => c.Id == did && c.ComparisonResultId == cid);
        if (model == null)
        {
            return Task.FromResult<object>(null!);
        }
        var projectId = db.Comparisons
            .Where(c => c.Id == cid)
            .Select(c => c.ProjectId)
            .SingleOrDefault();
        // When no project is found, a new Project stands in, so scripting runs with the options
        // that object gives.
        var project = db.Projects.FirstOrDefault(p => p.ProjectId == projectId) ?? new Project();

        var comparison = JsonConvert
            .DeserializeObject<ComparisonDto>(model!.SerializedComparison, ComparisonModel.SerializationSettings)!
            .ToComparison();
        // The change script is planned in the direction that deploys to the Y side. It gets an
        // empty dependency list and a querier bound to this database, project, comparison and row.
        var plan = changeScriptCreator.CreateChangeScript(
            comparison,
            ScriptingDirection.DeployingToY,
            new List<PgDepend>(),
            project.GetScriptingOptions(),
            new ComparisonModelsQuerier(db, project.ProjectId, cid, model),
            false,
            false,
            null,
            null
        );

        // Only the formatted script text is returned, as a bare string.
        return Task.FromResult<object>(scriptFormatter.Format(plan).ScriptText(null));
    }

    private static Task<object> DifferenceCreateByOids(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var createScriptCreator = ctx.Scope.GetRequiredService<ICreateScriptCreator>();
        var scriptFormatter = ctx.Scope.GetRequiredService<IScriptFormatter>();
        var cid = ctx.PathInt("cid");
        // ignoreColumnOrder is true only when the query value parses as true; a missing or
        // unparsable value gives false.
        var ignoreColumnOrder = bool.TryParse(ctx.Q("ignoreColumnOrder"), out var parsed) && parsed;

        // An oid that does not parse or is 0 becomes null, which marks that side as absent. For
        // example, xOid "0" and yOid "1234" lead to the X IS NULL AND Y = 1234 query below.
        uint? xOid = uint.TryParse(ctx.PathStr("xOid"), out var x) && x > 0u ? x : null;
        uint? yOid = uint.TryParse(ctx.PathStr("yOid"), out var y) && y > 0u ? y : null;

        ComparisonModel model;
        // The query is chosen by which side is absent, because a null side has to be matched with
        // IS NULL rather than =. FromSqlInterpolated passes the interpolated values as SQL
        // parameters, and First throws when no row matches.
        if (!xOid.HasValue)
        {
            model = db.ComparisonModels
                .FromSqlInterpolated($"SELECT Id, ComparisonResultId, SerializedComparison, Status, Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels WHERE X IS NULL AND Y = {yOid} AND ComparisonResultId = {cid}")
                .First();
        }
        else if (!yOid.HasValue)
        {
            model = db.ComparisonModels
                .FromSqlInterpolated($"SELECT Id, ComparisonResultId, SerializedComparison, Status, Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels WHERE Y IS NULL AND X = {xOid} AND ComparisonResultId = {cid}")
                .First();
        }
        else
        {
            model = db.ComparisonModels
                .FromSqlInterpolated($"SELECT Id, ComparisonResultId, SerializedComparison, Status, Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels WHERE Y = {yOid} AND X = {xOid} AND ComparisonResultId = {cid}")
                .First();
        }

        // The project is looked up only when the comparison exists and has a ProjectId; otherwise
        // project ??= below puts a new Project in its place.
        var compResult = db.Comparisons.FirstOrDefault(c => c.Id == cid);
        var project = compResult != null && compResult.ProjectId.HasValue
            ? db.Projects.FirstOrDefault(p => p.ProjectId == compResult.ProjectId)
            : null;

        var comparison = JsonConvert
            .DeserializeObject<ComparisonDto>(model.SerializedComparison, ComparisonModel.SerializationSettings)!
            .ToComparison();
        project ??= new Project();

        var opts = project.GetScriptingOptions();
        // The query's ignoreColumnOrder sets OrderColumnsByName, whatever the project's own
        // options hold, and both scripts below use it.
        opts.OrderColumnsByName = ignoreColumnOrder;

        // Both sides are scripted with the same options object, one for XObject and one for
        // YObject.
        return Task.FromResult<object>(new
        {
            xScript = CreateScript(createScriptCreator, scriptFormatter, opts, comparison.XObject),
            yScript = CreateScript(createScriptCreator, scriptFormatter, opts, comparison.YObject)
        });
    }

    private static Task<object> DifferenceRelated(DispatchContext ctx)
    {
        // GetRelatedObjects gives a nullable pair. When it has no value the result is null;
        // otherwise its two parts become the dependencies and dependents properties.
        var related = ctx.Scope
            .GetRequiredService<IDependencyGraphService>()
            .GetRelatedObjects(ctx.PathInt("cid"), ctx.PathInt("did"));
        if (!related.HasValue)
        {
            return Task.FromResult<object>(null!);
        }

        var (dependencies, dependents) = related.Value;
        return Task.FromResult<object>(new { dependencies, dependents });
    }

    private static Task<object> DifferenceChildren(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var comparisonService = ctx.Scope.GetRequiredService<IComparisonService>();
        var did = ctx.PathInt("did");

        // The row is found by the difference id alone. SingleOrDefault gives null when no row has
        // that id and throws if several do.
        var serialized = db.ComparisonModels
            .Where(c => c.Id == did)
            .Select(c => c.SerializedComparison)
            .SingleOrDefault();
        if (serialized == null)
        {
            // A missing row still gets an answer with a children property, set to null, so the
            // result has the same shape as for a found row.
            return Task.FromResult<object>(new { children = (object?)null });
        }

        var comparison = JsonConvert
            .DeserializeObject<ComparisonDto>(serialized, ComparisonModel.SerializationSettings)!
            .ToComparison();
        return Task.FromResult<object>(new { children = comparisonService.GetChildren(comparison) });
    }

    private static Task<object> ComparisonDifferences(DispatchContext ctx)
    {
        var db = ctx.Scope.GetRequiredService<PgCompareContext>();
        var id = ctx.PathInt("id");

        // items stays an unexecuted query that runs only when the result is enumerated, so the
        // PgCompareContext must still be usable at that time. Unlike ComparisonDifferencesSince,
        // it reads no SerializedComparison and gives no x, y or children.
        var items = db.ComparisonModels
            .Where(c => c.ComparisonResultId == id)
            .Select(c => new
            {
                i = c.Id,
                t = c.DifferenceObjectType,
                n = c.Name,
                xs = c.XSchema,
                ys = c.YSchema,
                s = c.Status
            });

        return Task.FromResult<object>(new { id, items });
    }
}
