/*
 * Builds a data-sync script from a stored data comparison, keeps it as a draft and returns its id,
 * and serves a draft's text back on request. Draft calls GenerateScript, which loads every
 * comparison model of the requested result and deserializes its column pairing and sort columns.
 * It then filters the stored row differences by selected ids and by the statuses that match the
 * include flags and direction. One planner turns each table's differences into a script and wraps
 * the collected table scripts in a transaction. Text looks the draft up by id.
 */
using DataCompare;
using DataScripting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DraraVia.Models;
using DraraVia.Models.Dto;

namespace DraraVia.Controllers;

[Route("api/[controller]")]
public class DataScriptsController : Controller
{
    private readonly PgCompareContext m_Context;
    private readonly IDataDraftScriptService m_DraftService;
    private readonly ILogger<DataScriptsController> m_Logger;

    public DataScriptsController(PgCompareContext context, IDataDraftScriptService draftService, ILogger<DataScriptsController> logger)
    {
        m_Context = context;
        m_DraftService = draftService;
        m_Logger = logger;
    }

    [HttpPost("draft")]
    public IActionResult Draft([FromBody] DataScriptRequest request)
    {
        try
        {
            // The script is stored first, so the returned id can be passed to Text; LineCount
            // counts pieces split on '\n', so "a\nb\n" gives 3 and a script with no newline gives
            // 1.
            var script = GenerateScript(request);
            var draftId = m_DraftService.AddDraft(script);
            return new JsonResult(new
            {
                Id = draftId,
                LineCount = script.Split('\n').Length
            })
            {
                StatusCode = 200,
            };
        }
        catch (Exception ex)
        {
            // The failure is logged with the comparison id and rethrown, so the caller still gets
            // the error response.
            m_Logger.LogError(ex, "Failed to generate data script for comparison {Id}", request.DataComparisonResultId);
            throw;
        }
    }

    [HttpPost("text")]
    public IActionResult Text([FromBody] DataScriptTextRequest request)
    {
        var text = m_DraftService.GetDraft(request.DraftId);
        // An unknown draft id gives 404 rather than empty text.
        if (text is null)
        {
            return NotFound();
        }

        return Content(text, "text/plain");
    }

    private string GenerateScript(DataScriptRequest request)
    {
        // One planner serves every table so that WrapInTransaction at the end receives all
        // per-table scripts together.
        var planner = new DataScriptPlanner();
        var scripts = new List<string>();

        var views = m_Context.DataComparisonModels
            .Where(m => m.DataComparisonResultId == request.DataComparisonResultId)
            .ToList();

        foreach (var viewModel in views)
        {
            var dataComparison = JsonConvert.DeserializeObject<DataComparison>(
                viewModel.SerliazedDataComparison, DataComparisonModel.SerializationSettings);
            // A model whose JSON deserializes to null is skipped and adds no script.
            if (dataComparison is null)
            {
                continue;
            }

            string schemaName;
            string viewName;

            // For XToY the Y schema is the target, falling back to the X schema and then "public";
            // the other direction uses the X schema or "public". The table name is the same either
            // way.
            if (request.Direction == ScriptDirection.XToY)
            {
                schemaName = viewModel.YSchema ?? viewModel.XSchema ?? "public";
                viewName = viewModel.Name;
            }
            else
            {
                schemaName = viewModel.XSchema ?? "public";
                viewName = viewModel.Name;
            }

            // Column names and types always come from the X side of each pair, with quotes
            // removed; a pair without an X column yields an empty name and type, and null
            // PairedColumns yields no columns.
            var columns = dataComparison.PairedColumns?
                              .Select(p => new ColumnDescriptor
                              {
                                  Name = StripQuotes(p.XColumn?.Name ?? ""),
                                  DataType = p.XColumn?.DataType ?? ""
                              })
                              .ToList()
                          ?? new List<ColumnDescriptor>();

            var keyColumnNames = dataComparison.XSortColumns?.Select(StripQuotes).ToList() ?? [];

            var context = new DataScriptTableContext
            {
                SchemaName = schemaName,
                TableName = viewName,
                Columns = columns,
                KeyColumnNames = keyColumnNames
            };

            var differencesQuery = m_Context.DataComparisonDifferenceModels
                .Where(d => d.DataComparisonModelId == viewModel.Id);

            // An empty selection means every difference of this view is considered.
            if (request.SelectedRowIds.Count > 0)
            {
                differencesQuery = differencesQuery.Where(d => request.SelectedRowIds.Contains(d.Id));
            }

            var relevantStatuses = GetRelevantStatuses(request);
            // If no include flag is set the status list is empty and no rows match.
            differencesQuery = differencesQuery.Where(d => relevantStatuses.Contains(d.Status));

            // Ordering by Id keeps the statements in a repeatable order.
            var differenceModels = differencesQuery.OrderBy(d => d.Id).ToList();
            var differences = differenceModels
                .Select(d => JsonConvert.DeserializeObject<DataRowDifference>(
                    d.SerializedComparison, DataComparisonDifferenceModel.SerializationSettings)!)
                .ToList();

            var tableScript = planner.GenerateTableScript(
                context, differences, request.Direction,
                request.IncludeInserts, request.IncludeUpdates, request.IncludeDeletes);

            scripts.Add(tableScript);
        }

        return planner.WrapInTransaction(scripts);
    }

    /// <summary>
    /// Maps the include flags to stored status strings, swapping the meaning of "Only in X" and
    /// "Only in Y" by direction; for example, XToY with inserts and deletes gives ["Only in X",
    /// "Only in Y"].
    /// </summary>
    private static List<string> GetRelevantStatuses(DataScriptRequest request)
    {
        var statuses = new List<string>();
        if (request.Direction == ScriptDirection.XToY)
        {
            if (request.IncludeInserts)
            {
                statuses.Add("Only in X");
            }

            if (request.IncludeUpdates)
            {
                statuses.Add("Different");
            }

            if (request.IncludeDeletes)
            {
                statuses.Add("Only in Y");
            }
        }
        else
        {
            if (request.IncludeInserts)
            {
                statuses.Add("Only in Y");
            }

            if (request.IncludeUpdates)
            {
                statuses.Add("Different");
            }

            if (request.IncludeDeletes)
            {
                statuses.Add("Only in X");
            }
        }

        return statuses;
    }

    private static string StripQuotes(string name)
    {
        // Removes one pair of surrounding quotes and unescapes doubled quotes, so "a""b" becomes
        // a"b; a lone " fails the length check and is returned unchanged.
        if (name.StartsWith('"') && name.EndsWith('"') && name.Length >= 2)
        {
            return name[1..^1].Replace("\"\"", "\"");
        }

        return name;
    }
}
