/*
 * Serves two POST endpoints for change scripts. The draft endpoint builds a script from a stored
 * comparison and caches it, and the text endpoint returns a cached draft as plain text. Draft
 * reads comparison metadata and the non-identical comparison models from the database context and
 * deserializes each model into a comparison. It then plans a change script with the project's
 * scripting options, formats it and stores it through the draft service. The id from that service
 * is what text later needs in its options, so draft must run first.
 */
using System;
using System.Linq;
using Comparison;
using DatabaseObjects.Postgres;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PostgresCompare;
using DraraVia.Acquisition;
using DraraVia.Dto;
using DraraVia.Models;
using DraraVia.Presentation;
using DraraVia.Services;
using ScriptPlanning;
using Scripting;
using Scripting.Formatting;

namespace DraraVia.Controllers
{
    [Route("api/[controller]")]
    public class ScriptsController : Controller
    {
        public const string GET_SCRIPT_ROUTE = "GetScript";
        private readonly PgCompareContext m_Context;
        private readonly IDraftScriptService m_DraftScriptService;
        private readonly ILogger<ScriptsController> m_Logger;
        private readonly IChangeScriptCreator m_ScriptCreator;
        private readonly IScriptFormatter m_ScriptFormatter;
        private readonly ISentryLogger m_SentryLogger;

        public ScriptsController(PgCompareContext connectionContext, IChangeScriptCreator scriptCreator,
            IScriptFormatter scriptFormatter, IDraftScriptService draftScriptService,
            ILogger<ScriptsController> logger, ISentryLogger sentryLogger)
        {
            m_Context = connectionContext;
            m_DraftScriptService = draftScriptService;
            m_ScriptCreator = scriptCreator;
            m_ScriptFormatter = scriptFormatter;
            m_Logger = logger;
            m_SentryLogger = sentryLogger;
        }

        /// <summary>
        /// Does no database work. The script body comes only from the draft service, and the listed
        /// changes are joined with commas, so [4, 7] becomes "4,7" before ScriptResult renders the
        /// text.
        /// </summary>
        [HttpPost("text")]
        public IActionResult Text([FromBody] ScriptTextOptions options)
        {
            var draft = m_DraftScriptService.GetDraft(options.DraftId);
            var scriptResult = new ScriptResult { FormattedScript = draft, IncludedChanges = string.Join(",", options.IncludedChanges) };

            return Content(scriptResult.GetScriptText(), "text/plain");
        }

        [HttpPost("draft")]
        public IActionResult Draft([FromBody] DraftScriptOptions draftScriptOptions)
        {
            try
            {
                // Projects only the columns needed for metadata, dependency data and the project
                // lookup. FirstOrDefault yields null for an unknown id, which is answered with 404
                // further down.
                var comparison = m_Context.Comparisons.Where(c => c.Id == draftScriptOptions.ComparisonResultId)
                    .Select(c => new
                    {
                        c.ProjectId,
                        c.SerializedDependencies,
                        c.XDatabaseName,
                        c.YDatabaseName,
                        c.CreatedAt
                    }).FirstOrDefault();
                // Rows whose status is "Identical" are left out, so they never reach the script
                // planner.
                var comparisonModels =
                    m_Context.ComparisonModels.Where(c =>
                        c.ComparisonResultId == draftScriptOptions.ComparisonResultId && c.Status != "Identical")
                    .Select(c => new
                    {
                        c.Id,
                        c.SerializedComparison
                    });

                // An empty list means every non-identical difference is kept. A list such as [3,
                // 5] keeps only models with those ids, and the filter is added before ToList runs
                // the query.
                if (draftScriptOptions.IncludedDifferences.Count > 0)
                    comparisonModels = comparisonModels.Where(c => draftScriptOptions.IncludedDifferences.Contains(c.Id));

                var modelsList = comparisonModels.ToList();
                // Select is lazy, so each model is deserialized only when the script creator
                // enumerates the sequence.
                var comparisons = modelsList.Select(c => JsonConvert
                    .DeserializeObject<ComparisonDto>(c.SerializedComparison, ComparisonModel.SerializationSettings)
                    .ToComparison());
                if (comparison == null)
                    return NotFound();

                var project = m_Context.Projects.Where(p => p.ProjectId == comparison.ProjectId).FirstOrDefault();

                var scriptingOptions = project.GetScriptingOptions();
                // Progress logging comes from the request and overrides whatever the project's
                // options held.
                scriptingOptions.IncludeProgressLogging = draftScriptOptions.IncludeProgressLogging;

                // The stored dependency list is deserialized and handed to the planner together
                // with the comparisons and direction.
                var scriptPlan = m_ScriptCreator.CreateChangeScript(comparisons, draftScriptOptions.Direction,
                    JsonConvert.DeserializeObject<PgDependList>(comparison.SerializedDependencies ?? ""), scriptingOptions);

                var formattedScript = m_ScriptFormatter.Format(scriptPlan);
                // This id is sent back inside DraftScript and is the DraftId that the text
                // endpoint expects.
                var id = m_DraftScriptService.AddDraft(formattedScript);
                var version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
                var scriptMetadata = new ScriptMetadata()
                {
                    SourceDatabase = comparison.XDatabaseName,
                    TargetDatabase = comparison.YDatabaseName,
                    ComparedAt = comparison.CreatedAt,
                    GeneratedAt = DateTime.Now,
                    Version = version?.ToString(3) ?? "unknown"
                };

                var draftScript = Json(new DraftScript(formattedScript, id, scriptMetadata));
                draftScript.StatusCode = 200;

                m_SentryLogger.Log("Draft created");
                return draftScript;
            }
            catch (Exception e)
            {
                //Needed because mvc doesn't capture failures into Sentry.
                m_SentryLogger.LogException(e);
                // Rethrowing after logging keeps the request failing as it would without the
                // catch.
                throw e;
            }
        }
    }
}
