/*
 * Serves the web API's comparison screens in three ways. It turns a comparison's differences into
 * a nested tree for display. It searches stored differences and notes from the latest run of each
 * project. It writes a report file in a chosen format. Queries go through the injected database
 * context without change tracking. The script creators and formatter are passed only to the HTML
 * and CSV writers, and the logger records each report once it is written.
 */
using DraraVia.Models;
using Comparison;
using Comparison.Comparers.Cluster;
using ScriptPlanning;
using Scripting.Formatting;
using DraraVia.Controllers;
using Microsoft.EntityFrameworkCore;

namespace DraraVia.Services;

public class ComparisonService : IComparisonService
{
    /// <summary>
    /// The context is the only data source here; every query uses AsNoTracking, so nothing read is
    /// changed or saved.
    /// </summary>
    private readonly PgCompareContext m_Context;
    private readonly ICreateScriptCreator m_CreateScriptCreator;
    private readonly IChangeScriptCreator m_ChangeScriptCreator;
    private readonly IScriptFormatter m_ScriptFormatter;
    private readonly ISentryLogger m_SentryLogger;

    public ComparisonService(
        PgCompareContext context,
        ICreateScriptCreator createScriptCreator,
        IChangeScriptCreator changeScriptCreator,
        IScriptFormatter scriptFormatter,
        ISentryLogger sentryLogger)
    {
        m_Context = context;
        m_CreateScriptCreator = createScriptCreator;
        m_ChangeScriptCreator = changeScriptCreator;
        m_ScriptFormatter = scriptFormatter;
        m_SentryLogger = sentryLogger;
    }

    //Returns the list of properties and children for the given group of comparisons
    public List<Object>? GetChildren(Comparison.Comparison comparison)
    {
        // Property differences come first as leaves carrying both side values, then subcomparisons
        // in their own order. The casts give both anonymous shapes the same member names and
        // types, so they share one compiler-generated type.
        var children = comparison.Differences.Select(d => new
        {
            name = d.PropertyName,
            status = FriendlyStatus(d.Status),
            type = "Property",
            xValue = (Object?)d.XValue,
            yValue = (Object?)d.YValue,
            children = (List<Object>?)null
        }).ToList<Object>();

        foreach (var c in comparison.SubComparisons)
        {
            // Recursion mirrors the nesting of SubComparisons, so a subcomparison with no
            // differences and no subcomparisons gets null children.
            children.Add(new
            {
                name = c.Name,
                status = FriendlyStatus(c.Status()),
                type = c.ComparisonObjectType.DisplayName,
                xValue = (Object?)null,
                yValue = (Object?)null,
                children = GetChildren(c)
            });
        }

        // Returning null rather than an empty list marks a node as childless, the same way
        // property leaves are marked.
        return children.Count > 0 ? children : null;
    }

    //Returns filtered ComparisonModel objects from the LATEST execution of each
    //comparison config (ProjectId), ordered by ComparisonModel.Name (capped at 20),
    //followed by matching comparison notes and data comparison notes.
    public IEnumerable<Object> SearchDifferences(string? q, string? status, string? type)
    {
        // With all three filters blank, the method returns nothing without querying, so a search
        // never lists every stored model.
        if (string.IsNullOrWhiteSpace(q) && string.IsNullOrWhiteSpace(status) && string.IsNullOrWhiteSpace(type))
            return Array.Empty<Object>();

        // For each ProjectId, the highest Id among active, finished comparisons counts as the
        // latest run. For example, runs 10 and 14 plus an in-progress run 17 yield 14. Comparisons
        // with no project never qualify.
        var latestIds = m_Context.Comparisons.AsNoTracking()
            .Where(c => c.Active && !c.InProgress && c.ProjectId != null)
            .GroupBy(c => c.ProjectId)
            .Select(g => g.Max(c => c.Id))
            .ToList();

        if (latestIds.Count == 0)
            return Array.Empty<Object>();

        var query = m_Context.ComparisonModels.AsNoTracking()
            .Where(cm => latestIds.Contains(cm.ComparisonResultId));

        if (!string.IsNullOrWhiteSpace(q))
        {
            // Lowering both sides makes the name filter a case-insensitive substring match.
            var term = q.ToLower();
            query = query.Where(c => c.Name.ToLower().Contains(term));
        }

        if (!string.IsNullOrWhiteSpace(status))
        {
            // Friendly words map to stored status text: "new" and "onlyinx" both give "Only in X",
            // mirroring the New/Dropped labels from FriendlyStatus. An unmapped value falls back
            // to a case-insensitive substring match, so "diff" still finds "Different".
            var statusMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "different", "Different" },
                { "new",       "Only in X" },
                { "dropped",   "Only in Y" },
                { "onlyinx",   "Only in X" },
                { "onlyiny",   "Only in Y" }
            };
            query = statusMap.TryGetValue(status, out var mapped)
                ? query.Where(c => c.Status == mapped)
                : query.Where(c => c.Status.ToLower().Contains(status.ToLower()));
        }

        if (!string.IsNullOrWhiteSpace(type))
        {
            var typeTerm = type.ToLower();
            // The object type filter is a case-insensitive substring match, so "tab" matches
            // "Table".
            query = query.Where(c => c.DifferenceObjectType.ToLower().Contains(typeTerm));
        }

        // Resolve baseline project ("who changed this?") from the ComparisonResult
        // row that produced each ComparisonModel.
        var orderedComparisons = m_Context.Comparisons.AsNoTracking().Where(c => latestIds.Contains(c.Id));
        // Projects are joined to the latest comparisons and keyed by comparison Id, so each model
        // can find its project and run time through ComparisonResultId. The int? cast lets the
        // join key match the nullable ProjectId.
        var projectLookup = m_Context.Projects.AsNoTracking()
            .Join(
                orderedComparisons,
                p => (int?)p.ProjectId,
                c => c.ProjectId,
                (p, c) => new { ProjectId = p.ProjectId, ProjectName = p.Name, ComparisonId = c.Id, c.CreatedAt })
            .ToDictionary(x => x.ComparisonId);

        // Sorting by name and the cap of 20 run in the database before ToList. The second Select
        // runs in memory so it can use the dictionary. A model whose run has no matching project
        // gets null baseline fields. Timestamps are converted to local time and written in
        // round-trip "o" format.
        var items = query.OrderBy(cm => cm.Name).Take(20)
            .Select(r => new { r.Name, r.DifferenceObjectType, r.Status, r.XSchema, r.YSchema, r.ComparisonResultId })
            .ToList()
            .Select(r =>
            {
                projectLookup.TryGetValue(r.ComparisonResultId, out var proj);
                return new
                {
                    sourceType = "difference",
                    name = r.Name,
                    diffType = r.DifferenceObjectType,
                    status = r.Status,
                    xSchema = r.XSchema,
                    ySchema = r.YSchema,
                    baselineProjectId = proj != null ? (int?)proj.ProjectId : null,
                    baselineProjectName = proj != null ? (string?)proj.ProjectName : null,
                    baselineCreatedAt = proj != null ? proj.CreatedAt.ToLocalTime().ToString("o") : null,
                    comparisonId = r.ComparisonResultId
                };
            }).ToList<Object>();

        IEnumerable<Object> notes = Array.Empty<Object>();
        if (!string.IsNullOrWhiteSpace(q))
        {
            var noteTerm = q.ToLower();
            // Comparison notes are searched only when q is given. They are not limited to the
            // latest run, and any five matching rows are taken since no ordering is applied.
            var comparisonsWithNote = m_Context.Comparisons.AsNoTracking()
                .Where(c => c.Active && !c.InProgress && c.Note != null && c.Note.ToLower().Contains(noteTerm));
            var noteRows = comparisonsWithNote
                .Select(c => new { c.Id, c.Note, c.ProjectId, c.CreatedAt })
                .Take(5)  // 5 per source
                .ToList();
            // Names for the distinct project ids come from one query. A row without a project
            // looks up 0, which leaves projName null unless a project has Id 0.
            var noteProjectIds = noteRows.Where(n => n.ProjectId.HasValue).Select(n => n.ProjectId).Distinct().ToList();
            var noteProjectNames = m_Context.Projects.AsNoTracking()
                .Where(p => noteProjectIds.Contains(p.ProjectId))
                .ToDictionary(p => p.ProjectId, p => p.Name);
            notes = noteRows.Select(n =>
            {
                noteProjectNames.TryGetValue(n.ProjectId ?? 0, out var projName);
                return new
                {
                    sourceType = "note",
                    name = n.Note,
                    baselineProjectId = n.ProjectId,
                    baselineProjectName = projName,
                    baselineCreatedAt = n.CreatedAt.ToLocalTime().ToString("o"),
                    comparisonId = n.Id
                };
            }).ToList<Object>();
        }

        IEnumerable<Object> dataCmpNotes = Array.Empty<Object>();
        if (!string.IsNullOrWhiteSpace(q))
        {
            var noteTerm = q.ToLower();
            // Data comparison notes are sorted newest first before the cap of five. Unlike
            // comparison notes, they are not filtered on Active.
            var dataCmpWithNote = m_Context.DataComparisons.AsNoTracking()
                .Where(d => !d.InProgress && d.Note != null && d.Note.ToLower().Contains(noteTerm))
                .OrderByDescending(d => d.CreatedAt);
            var dataCmpNoteRows = dataCmpWithNote
                .Select(d => new { d.Id, d.Note, d.DataProjectId, d.CreatedAt })
                .Take(5)  // 5 per source
                .ToList();
            // DataProjectId is used directly as the key here, with no null handling as on the
            // comparison side.
            var dataProjectIds = dataCmpNoteRows.Select(x => x.DataProjectId).Distinct().ToList();
            var dataProjectNames = m_Context.DataProjects.AsNoTracking()
                .Where(p => dataProjectIds.Contains(p.DataProjectId))
                .ToDictionary(p => p.DataProjectId, p => p.Name);
            dataCmpNotes = dataCmpNoteRows.Select(n =>
            {
                dataProjectNames.TryGetValue(n.DataProjectId, out var projName);
                return new
                {
                    sourceType = "dataComparisonNote",
                    name = n.Note,
                    baselineProjectId = n.DataProjectId,
                    baselineProjectName = projName,
                    baselineCreatedAt = n.CreatedAt.ToLocalTime().ToString("o"),
                    comparisonId = n.Id
                };
            }).ToList<Object>();
        }

        // Merge in order: Differences, Notes, DataComparisonNotes
        return items.Concat(notes).Concat(dataCmpNotes);
    }

    //Generate a report of the comparison to a file in the requested format
    public void GenerateReport(int comparisonId, CsvOptions csvOptions)
    {
        // Only statuses switched on in the options are reported. If none are selected the list is
        // empty, Contains matches nothing, and the report has no records.
        var statuses = new List<string>();
        if (csvOptions.IncludeIdentical)
            statuses.Add(DiffStatus.Identical.DisplayName);
        if (csvOptions.IncludeDifferent)
            statuses.Add(DiffStatus.Different.DisplayName);
        if (csvOptions.IncludeOnlyInX)
            statuses.Add(DiffStatus.OnlyInX.DisplayName);
        if (csvOptions.IncludeOnlyInY)
            statuses.Add(DiffStatus.OnlyInY.DisplayName);

        // Query comparison models directly from database
        var records = m_Context.ComparisonModels
            .FromSqlRaw(@"SELECT Id, ComparisonResultId, SerializedComparison, Status, Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels")
            .AsNoTracking()
            .Where(c => c.ComparisonResultId == comparisonId && statuses.Contains(c.Status))
            .Select(c => new CsvWritingService.ReportRecord
            {
                ObjectType = c.DifferenceObjectType,
                ObjectName = c.Name,
                XSchemaName = c.XSchema,
                YSchemaName = c.YSchema,
                Status = c.Status,
                SerializedComparison = c.SerializedComparison
            });

        // A matching comparison row is expected. For an unknown comparisonId, comparison is null
        // and reading its ProjectId on the next line throws.
        var comparison = m_Context.Comparisons.AsNoTracking().FirstOrDefault(c => c.Id == comparisonId)!;
        // When the project is not found, a default Project supplies the scripting options.
        var scriptingOptions = (m_Context.Projects.AsNoTracking().FirstOrDefault(p => p.ProjectId == comparison.ProjectId) ?? new Project()).GetScriptingOptions();

        // The format is matched case-insensitively, and a null or unknown format falls through to
        // CSV. Only HTML and CSV receive the script tools, scripting options and include-SQL
        // flags; JSON, xlsx and md receive the comparison row instead.
        switch (csvOptions.Format?.ToLower())
        {
            case "html":
                var htmlReportService = new HtmlReportService(m_CreateScriptCreator, m_ScriptFormatter, m_ChangeScriptCreator);
                htmlReportService.WriteHtml(csvOptions.Filename, records, comparison, scriptingOptions, csvOptions.IncludeCreateSQL, csvOptions.IncludeChangeSQL);
                break;
            case "json":
                var jsonReportService = new JsonReportService();
                jsonReportService.WriteJson(csvOptions.Filename, records, comparison);
                break;
            case "xlsx":
                var excelReportService = new ExcelReportService();
                excelReportService.WriteExcel(csvOptions.Filename, records, comparison);
                break;
	    case "md":
		    var markdownReportService = new MarkdownReportService();
		    markdownReportService.WriteMarkdown(csvOptions.Filename, records, comparison);
		    break;
        default:
                var csvWritingService = new CsvWritingService(m_CreateScriptCreator, m_ScriptFormatter, m_ChangeScriptCreator);
                csvWritingService.WriteCsv(csvOptions.Filename, records, scriptingOptions, csvOptions.IncludeCreateSQL, csvOptions.IncludeChangeSQL);
                break;
        }

        // The log entry is written only after the chosen writer returns, so a writer that throws
        // leaves no entry.
        m_SentryLogger.Log("Report generated");
    }

    /// <summary>
    /// OnlyInX shows as "New" and OnlyInY as "Dropped", and any other status uses its display name.
    /// Only the GetChildren tree uses these labels; search results return the stored status text
    /// unchanged.
    /// </summary>
    private static string FriendlyStatus(DiffStatus status) =>
        status == DiffStatus.OnlyInX ? "New" :
        status == DiffStatus.OnlyInY ? "Dropped" :
        status.DisplayName;
}
