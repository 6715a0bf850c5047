/*
 * Stores and reads pipelines, which are ordered lists of database stages plus comparisons between
 * pairs of those stages, together with their run history, all through one Entity Framework
 * context. The read methods project entities into anonymous objects, turning each comparison's
 * stored stage identifiers into positions in the stage list sorted by Order. The write methods go
 * the other way: the client sends comparisons with XStageIndex and YStageIndex positions, and
 * SaveComparisons resolves them to stage identifiers. Because of this, the stages must be saved
 * before the comparisons. ReorderStages and DeleteStage also remove steps of the latest run whose
 * pair of neighbouring stages changed, and then mark that run Partial.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraraVia.Models;

namespace DraraVia.Services
{
    /**
     * PipelineService
     *
     * This class handles the server side logic for the Pipeline Builder feature.
     */
    public class PipelineService : IPipelineService
    {
        /// <summary>
        /// Every query and save in the class goes through this one context; the editing methods
        /// load tracked entities, while the read methods use AsNoTracking.
        /// </summary>
        private readonly PgCompareContext m_Db;

        public PipelineService(PgCompareContext db)
        {
            m_Db = db;
        }

        /// <summary>
        /// Builds the list view from three queries: the pipelines with their stages and
        /// comparisons, the newest run of each pipeline, and the steps of those runs with their
        /// result status. It then joins them in memory per pipeline. The per-pipeline option flags
        /// that Get returns are not part of this projection.
        /// </summary>
        public object GetAll()
        {
            var pipelines = m_Db.Pipelines
                .AsNoTracking()
                .Include(p => p.Stages).ThenInclude(s => s.ConnectionDetails)
                .Include(p => p.Comparisons)
                .ToList();

            // The latest run of each pipeline with its step status.
            var latestRuns = m_Db.PipelineRuns
                .AsNoTracking()
                .GroupBy(r => r.PipelineId)
                .Select(g => g.OrderByDescending(r => r.CreatedAt).First())
                .ToList();

            // The run identifiers are collected so the step query below can filter on them in the
            // database rather than loading every step.
            var latestRunIds = latestRuns.Select(r => r.PipelineRunId).ToList();
            // A left join to the comparison results, so a step whose ComparisonResultId matches no
            // result still appears, with Status null, InProgress false and NumDifferent 0.
            // NumDifferent is a per-row count of the result's models whose Status is not
            // "Identical"; for example, 5 models of which 3 are Identical gives 2.
            var latestSteps =
                (from s in m_Db.PipelineRunSteps.AsNoTracking()
                 where latestRunIds.Contains(s.PipelineRunId)
                 join c in m_Db.Comparisons on s.ComparisonResultId equals c.Id into cs
                 from c in cs.DefaultIfEmpty()
                 select new
                 {
                     s.PipelineRunId,
                     s.StepIndex,
                     Status = c != null ? c.Status : null,
                     InProgress = c != null ? c.InProgress : false,
                     NumDifferent = c != null
                         ? m_Db.ComparisonModels.AsNoTracking()
                               .Count(m => m.ComparisonResultId == c.Id && m.Status != "Identical")
                         : 0
                 }).ToList();

            // The in-memory join scans latestRuns and latestSteps once per pipeline.
            return pipelines.Select(p =>
            {
                // A pipeline that has never been run has no entry here, so its LatestRun is null
                // and steps stays null.
                var run = latestRuns.FirstOrDefault(r => r.PipelineId == p.PipelineId);
                var steps = run == null
                    ? null
                    : latestSteps.Where(s => s.PipelineRunId == run.PipelineRunId)
                                 .OrderBy(s => s.StepIndex).ToList();

                // Maps each stage identifier to its position in the Order-sorted stages. For
                // example, stages with Order 3, 7 and 9 and ids 12, 15 and 11 give 12→0, 15→1 and
                // 11→2. Comparisons naming an id outside this map are filtered out first, so the
                // positionById lookups below cannot throw.
                var positionById = p.Stages.OrderBy(s => s.Order).Select((s, i) => new { s.PipelineStageId, Position = i })
                                   .ToDictionary(t => t.PipelineStageId, t => t.Position);
                // CreatedAt values are stored as UTC and sent as server-local time in the
                // round-trip "o" format.
                return new
                {
                    PipelineId = p.PipelineId,
                    Name = p.Name,
                    Description = p.Description,
                    CreatedAt = p.CreatedAt.ToLocalTime().ToString("o"),
                    Stages = p.Stages.OrderBy(s => s.Order).Select(s => new
                    {
                        PipelineStageId = s.PipelineStageId,
                        Label = s.Label,
                        Order = s.Order,
                        DatabaseName = s.DatabaseName,
                        SchemaName = s.SchemaName,
                        ConnectionDetailsId = s.ConnectionDetailsId,
                        CanvasX = s.CanvasX,
                        CanvasY = s.CanvasY,
                        connectionName = s.ConnectionDetails == null ? null : s.ConnectionDetails.Name,
                    }),
                    Comparisons = (p.Comparisons ?? new List<PipelineComparison>()).Where(c => positionById.ContainsKey(c.XStageId) && positionById.ContainsKey(c.YStageId)).OrderBy(c => c.Order).Select(c => new
                    {
                        PipelineComparisonId = c.PipelineComparisonId,
                        Order = c.Order,
                        Label = c.Label,
                        XStageId = c.XStageId,
                        YStageId = c.YStageId,
                        XStageIndex = positionById[c.XStageId],
                        YStageIndex = positionById[c.YStageId],
                    }),
                    LatestRun = run == null ? null : new
                    {
                        PipelineRunId = run.PipelineRunId,
                        Status = run.Status,
                        CreatedAt = run.CreatedAt.ToLocalTime().ToString("o"),
                        Steps = steps.Select(s => new
                        {
                            StepIndex = s.StepIndex,
                            Status = s.Status,
                            InProgress = s.InProgress,
                            NumDifferent = s.NumDifferent,
                        }),
                    },
                };
            }).ToList();
        }

        /// <summary>
        /// Returns the editor view of one pipeline: its option flags, its stages, and its
        /// comparisons with both stage ids and stage positions. An unknown id gives null.
        /// </summary>
        public object Get(int id)
        {
            var p = m_Db.Pipelines
                .AsNoTracking()
                .Include(p => p.Stages).ThenInclude(s => s.ConnectionDetails)
                .Include(p => p.Comparisons)
                .FirstOrDefault(p => p.PipelineId == id);

            // No pipeline has this id, so the caller receives null rather than an exception.
            if (p == null)
            {
                return null;
            }

            // The pipeline is stored with database generated identifiers for its stages, so the
            // comparisons reference the saved stages by those identifiers. They are sent to the
            // client as positions within the ordered stage list, which is how the client builder
            // references the stages it is editing.
            var positionById = p.Stages.OrderBy(s => s.Order).Select((s, i) => new { s.PipelineStageId, Position = i })
                                   .ToDictionary(t => t.PipelineStageId, t => t.Position);

            // Comparisons whose stages no longer belong to the pipeline are dropped before
            // ordering, so every XStageIndex and YStageIndex refers to a stage present in the
            // returned list.
            var comparisons = (p.Comparisons ?? new List<PipelineComparison>()).Where(c => positionById.ContainsKey(c.XStageId) && positionById.ContainsKey(c.YStageId)).OrderBy(c => c.Order).Select(c => new
            {
                PipelineComparisonId = c.PipelineComparisonId,
                Order = c.Order,
                Label = c.Label,
                XStageId = c.XStageId,
                YStageId = c.YStageId,
                XStageIndex = positionById[c.XStageId],
                YStageIndex = positionById[c.YStageId],
            }).ToList();

            // The stages appear under the lower-case key "stages", in the same shape that
            // StagesDto returns.
            return new
            {
                PipelineId = p.PipelineId,
                Name = p.Name,
                Description = p.Description,
                CreatedAt = p.CreatedAt.ToLocalTime().ToString("o"),
                Comparisons = comparisons,
                IgnoreWhitespaceWhenComparingFunctions = p.IgnoreWhitespaceWhenComparingFunctions,
                IgnoreTablePartitions = p.IgnoreTablePartitions,
                IgnoreColumnOrder = p.IgnoreColumnOrder,
                IgnoreCodeComments = p.IgnoreCodeComments,
                IgnoreCase = p.IgnoreCase,
                IgnoreOwner = p.IgnoreOwner,
                IgnoreTablespace = p.IgnoreTablespace,
                IgnorePrivileges = p.IgnorePrivileges,
                IgnoreDefaults = p.IgnoreDefaults,
                IgnoreStatistics = p.IgnoreStatistics,
                ExcludeTablesLike = p.ExcludeTablesLike,
                CompareRoles = p.CompareRoles,
                CompareDatabases = p.CompareDatabases,
                CompareTablespaces = p.CompareTablespaces,
                CompareTables = p.CompareTables,
                CompareViews = p.CompareViews,
                CompareMaterializedViews = p.CompareMaterializedViews,
                CompareTriggers = p.CompareTriggers,
                CompareFunctions = p.CompareFunctions,
                CompareProcedures = p.CompareProcedures,
                CompareIndexes = p.CompareIndexes,
                CompareSchemas = p.CompareSchemas,
                CompareCompositeTypes = p.CompareCompositeTypes,
                CompareEnums = p.CompareEnums,
                CompareDomains = p.CompareDomains,
                CompareExtensions = p.CompareExtensions,
                CompareAccessMethods = p.CompareAccessMethods,
                CompareCasts = p.CompareCasts,
                CompareConversions = p.CompareConversions,
                CompareEventTriggers = p.CompareEventTriggers,
                CompareForeignDataWrappers = p.CompareForeignDataWrappers,
                CompareOperatorFamilies = p.CompareOperatorFamilies,
                CompareForeignServers = p.CompareForeignServers,
                CompareTextSearchParsers = p.CompareTextSearchParsers,
                CompareTextSearchTemplates = p.CompareTextSearchTemplates,
                CompareTextSearchDictionaries = p.CompareTextSearchDictionaries,
                CompareTextSearchConfigurations = p.CompareTextSearchConfigurations,
                CompareUserMappings = p.CompareUserMappings,
                ComparePublications = p.ComparePublications,
                CompareSubscriptions = p.CompareSubscriptions,
                CompareStatistics = p.CompareStatistics,
                ComparePolicies = p.ComparePolicies,
                CompareCollations = p.CompareCollations,
                CompareSequences = p.CompareSequences,
                CompareOperators = p.CompareOperators,
                CompareForeignTables = p.CompareForeignTables,
                CompareAggregates = p.CompareAggregates,
                CompareRanges = p.CompareRanges,
                CompareSettings = p.CompareSettings,
                stages = p.Stages.OrderBy(s => s.Order).Select(s => new
                {
                    PipelineStageId = s.PipelineStageId,
                    Label = s.Label,
                    Order = s.Order,
                    DatabaseName = s.DatabaseName,
                    SchemaName = s.SchemaName,
                    ConnectionDetailsId = s.ConnectionDetailsId,
                    CanvasX = s.CanvasX,
                    CanvasY = s.CanvasY,
                    connectionName = s.ConnectionDetails != null ? s.ConnectionDetails.Name : null,
                }),
            };
        }

        /**
         * Create - Creates a new Pipeline and its stages.
         *
         * Pipeline - A Pipeline model value. The call must ensure the pipeline does not exist.
         * returns - The newly created Pipeline.
         */
        public Pipeline Create(Pipeline pipeline)
        {
            // The creation time is always set here as UTC, whatever the client sent; the readers
            // convert it to local time.
            pipeline.CreatedAt = DateTime.UtcNow;

            // The stage positions are the client side identifiers of the comparisons. They are
            // not addressed by the save, which assigns the pipeline its own stage and comparison
            // identifiers.
            var incomingComparisons = pipeline.Comparisons?.ToList() ?? new List<PipelineComparison>();
            // The comparisons are detached before Add so they are not inserted with the values the
            // client sent. SaveComparisons inserts them later, once the stage identifiers exist.
            pipeline.Comparisons = null;
            // Renumbers the stages 0, 1, 2… in the order the client supplied them, before they are
            // saved.
            NormalizeStageOrder(pipeline.Stages);

            m_Db.Pipelines.Add(pipeline);
            // This save assigns the pipeline and stage identifiers that SaveComparisons reads, so
            // it must come before the next call.
            m_Db.SaveChanges();
            SaveComparisons(pipeline.PipelineId, incomingComparisons, pipeline.Stages);

            return pipeline;
        }

        /**
         * Renumbers the stages in the order they are supplied. The client sends the stages in
         * the order they are to run in, so this order is authoritative, and the save stores it
         * in the order column that every other part of the pipeline reads it from.
         */
        private static void NormalizeStageOrder(ICollection<PipelineStage> stages)
        {
            // A pipeline sent without stages is left as it is.
            if (stages == null)
            {
                return;
            }

            // The counter follows the collection's enumeration order. For example, stages arriving
            // with Order 5, 2 and 9 become 0, 1 and 2.
            var order = 0;
            foreach (var stage in stages)
            {
                stage.Order = order++;
            }
        }

        /**
         * Saves the comparisons of a pipeline. The comparisons reference the stages by their
         * position, which is resolved to the identifier of the saved stage at that position.
         * Comparisons whose positions are unknown or that compare a stage with itself are skipped.
         */
        private void SaveComparisons(int pipelineId, IEnumerable<PipelineComparison> incoming, ICollection<PipelineStage> savedStages)
        {
            // Sorting by Order and numbering the result makes the positions 0 to n−1 even when the
            // stored Order values have gaps. The positions then match the indexes the client and
            // the readers use.
            var savedStageAt = savedStages.OrderBy(s => s.Order).Select((s, i) => new { Position = i, s.PipelineStageId })
                                          .ToDictionary(t => t.Position, t => t.PipelineStageId);

            // Order is counted only over the comparisons actually added, so skipped entries leave
            // no gaps.
            var order = 0;
            foreach (var comparison in incoming)
            {
                // -1 marks a position that has no saved stage.
                var xId = savedStageAt.TryGetValue(comparison.XStageIndex, out var a) ? a : -1;
                var yId = savedStageAt.TryGetValue(comparison.YStageIndex, out var b) ? b : -1;

                // With 3 saved stages, the indexes (0, 3) are skipped because 3 has no stage, and
                // (1, 1) is skipped because both resolve to the same id. A pair repeated in the
                // input is not detected and is saved again.
                if (xId == -1 || yId == -1 || xId == yId)
                {
                    continue;
                }

                // Only the pipeline, the resolved stage ids, the new order and the label are kept;
                // any other values on the incoming comparison are ignored.
                m_Db.PipelineComparisons.Add(new PipelineComparison
                {
                    PipelineId = pipelineId,
                    XStageId = xId,
                    YStageId = yId,
                    Order = order++,
                    Label = comparison.Label,
                });
            }

            // All the added comparisons are written in one save; when nothing was added, the call
            // has no changes to write.
            m_Db.SaveChanges();
        }

        /**
         * Update - Updates an existing Pipeline.
         *
         * Id - The pipeline identifier.
         * Pipeline - A Pipeline model value.
         * returns - An updated Pipeline.
         */
        public Pipeline Update(int id, Pipeline updated)
        {
            // First throws InvalidOperationException when no pipeline has this id, whereas Get and
            // Delete handle that case quietly.
            var pipeline = m_Db.Pipelines
                .Include(p => p.Stages)
                .Include(p => p.Comparisons)
                .First(p => p.PipelineId == id);

            // Copy the user editable settings onto the tracked pipeline.
            pipeline.Name = updated.Name;
            // Each flag is copied unconditionally, so a flag that is absent from the request takes
            // its default value.
            pipeline.Description = updated.Description;
            pipeline.IgnoreWhitespaceWhenComparingFunctions = updated.IgnoreWhitespaceWhenComparingFunctions;
            pipeline.IgnoreTablePartitions = updated.IgnoreTablePartitions;
            pipeline.IgnoreColumnOrder = updated.IgnoreColumnOrder;
            pipeline.IgnoreCodeComments = updated.IgnoreCodeComments;
            pipeline.IgnoreCase = updated.IgnoreCase;
            pipeline.IgnoreOwner = updated.IgnoreOwner;
            pipeline.IgnoreTablespace = updated.IgnoreTablespace;
            pipeline.IgnorePrivileges = updated.IgnorePrivileges;
            pipeline.IgnoreDefaults = updated.IgnoreDefaults;
            pipeline.IgnoreStatistics = updated.IgnoreStatistics;
            pipeline.ExcludeTablesLike = updated.ExcludeTablesLike;
            pipeline.CompareRoles = updated.CompareRoles;
            pipeline.CompareDatabases = updated.CompareDatabases;
            pipeline.CompareTablespaces = updated.CompareTablespaces;
            pipeline.CompareTables = updated.CompareTables;
            pipeline.CompareViews = updated.CompareViews;
            pipeline.CompareMaterializedViews = updated.CompareMaterializedViews;
            pipeline.CompareTriggers = updated.CompareTriggers;
            pipeline.CompareFunctions = updated.CompareFunctions;
            pipeline.CompareProcedures = updated.CompareProcedures;
            pipeline.CompareIndexes = updated.CompareIndexes;
            pipeline.CompareSchemas = updated.CompareSchemas;
            pipeline.CompareCompositeTypes = updated.CompareCompositeTypes;
            pipeline.CompareEnums = updated.CompareEnums;
            pipeline.CompareDomains = updated.CompareDomains;
            pipeline.CompareExtensions = updated.CompareExtensions;
            pipeline.CompareAccessMethods = updated.CompareAccessMethods;
            pipeline.CompareCasts = updated.CompareCasts;
            pipeline.CompareConversions = updated.CompareConversions;
            pipeline.CompareEventTriggers = updated.CompareEventTriggers;
            pipeline.CompareForeignDataWrappers = updated.CompareForeignDataWrappers;
            pipeline.CompareOperatorFamilies = updated.CompareOperatorFamilies;
            pipeline.CompareForeignServers = updated.CompareForeignServers;
            pipeline.CompareTextSearchParsers = updated.CompareTextSearchParsers;
            pipeline.CompareTextSearchTemplates = updated.CompareTextSearchTemplates;
            pipeline.CompareTextSearchDictionaries = updated.CompareTextSearchDictionaries;
            pipeline.CompareTextSearchConfigurations = updated.CompareTextSearchConfigurations;
            pipeline.CompareUserMappings = updated.CompareUserMappings;
            pipeline.ComparePublications = updated.ComparePublications;
            pipeline.CompareSubscriptions = updated.CompareSubscriptions;
            pipeline.CompareStatistics = updated.CompareStatistics;
            pipeline.ComparePolicies = updated.ComparePolicies;
            pipeline.CompareCollations = updated.CompareCollations;
            pipeline.CompareSequences = updated.CompareSequences;
            pipeline.CompareOperators = updated.CompareOperators;
            pipeline.CompareForeignTables = updated.CompareForeignTables;
            pipeline.CompareAggregates = updated.CompareAggregates;
            pipeline.CompareRanges = updated.CompareRanges;
            pipeline.CompareSettings = updated.CompareSettings;

            // The comparisons are always replaced as a whole, so an update that sends none leaves
            // the pipeline with none.
            var incomingComparisons = updated.Comparisons?.ToList() ?? new List<PipelineComparison>();
            // The old comparisons are removed before the stages they reference, and they are
            // rebuilt from positions afterwards.
            m_Db.PipelineComparisons.RemoveRange(pipeline.Comparisons);

            // When no stages are sent, the saved stages stay, and the incoming comparisons are
            // resolved against them.
            if (updated.Stages != null)
            {
                // Sending stages deletes every existing stage row and inserts new ones. Stage
                // identifiers therefore change on each such update, and the canvas positions come
                // only from the incoming stages.
                m_Db.PipelineStages.RemoveRange(pipeline.Stages);
                NormalizeStageOrder(updated.Stages);

                foreach (var stage in updated.Stages)
                {
                    stage.PipelineStageId = 0;  // assigned by the database when the stages are saved
                    stage.PipelineId = id;
                }

                // The tracked pipeline takes a copy of the incoming list, so the new stages are
                // inserted as its children.
                pipeline.Stages = new List<PipelineStage>(updated.Stages);
            }

            // Saving here assigns the new stage identifiers before SaveComparisons maps positions
            // to them.
            m_Db.SaveChanges();
            SaveComparisons(id, incomingComparisons, pipeline.Stages);

            return pipeline;
        }

        /**
         * Duplicate - Creates a new pipeline as a copy of an existing one. The copy is independent,
         * so its stages are new database rows and its comparisons reference those new stages.
         *
         * Id - The identifier of the pipeline to copy.
         * returns - The newly created Pipeline.
         */
        public Pipeline Duplicate(int id)
        {
            // Like Update, this throws when the id does not exist.
            var original = m_Db.Pipelines
                .Include(p => p.Stages)
                .Include(p => p.Comparisons)
                .First(p => p.PipelineId == id);

            // The copy takes its settings, and its stages' connection, database, schema, label and
            // order. Canvas coordinates and run history are not carried over.
            var copy = new Pipeline
            {
                Name = $"Copy of {original.Name}",
                Description = original.Description,
                CreatedAt = DateTime.UtcNow,
                IgnoreWhitespaceWhenComparingFunctions = original.IgnoreWhitespaceWhenComparingFunctions,
                IgnoreTablePartitions = original.IgnoreTablePartitions,
                IgnoreColumnOrder = original.IgnoreColumnOrder,
                IgnoreCodeComments = original.IgnoreCodeComments,
                IgnoreCase = original.IgnoreCase,
                IgnoreOwner = original.IgnoreOwner,
                IgnoreTablespace = original.IgnoreTablespace,
                IgnorePrivileges = original.IgnorePrivileges,
                IgnoreDefaults = original.IgnoreDefaults,
                IgnoreStatistics = original.IgnoreStatistics,
                ExcludeTablesLike = original.ExcludeTablesLike,
                CompareRoles = original.CompareRoles,
                CompareDatabases = original.CompareDatabases,
                CompareTablespaces = original.CompareTablespaces,
                CompareTables = original.CompareTables,
                CompareViews = original.CompareViews,
                CompareMaterializedViews = original.CompareMaterializedViews,
                CompareTriggers = original.CompareTriggers,
                CompareFunctions = original.CompareFunctions,
                CompareProcedures = original.CompareProcedures,
                CompareIndexes = original.CompareIndexes,
                CompareSchemas = original.CompareSchemas,
                CompareCompositeTypes = original.CompareCompositeTypes,
                CompareEnums = original.CompareEnums,
                CompareDomains = original.CompareDomains,
                CompareExtensions = original.CompareExtensions,
                CompareAccessMethods = original.CompareAccessMethods,
                CompareCasts = original.CompareCasts,
                CompareConversions = original.CompareConversions,
                CompareEventTriggers = original.CompareEventTriggers,
                CompareForeignDataWrappers = original.CompareForeignDataWrappers,
                CompareOperatorFamilies = original.CompareOperatorFamilies,
                CompareForeignServers = original.CompareForeignServers,
                CompareTextSearchParsers = original.CompareTextSearchParsers,
                CompareTextSearchTemplates = original.CompareTextSearchTemplates,
                CompareTextSearchDictionaries = original.CompareTextSearchDictionaries,
                CompareTextSearchConfigurations = original.CompareTextSearchConfigurations,
                CompareUserMappings = original.CompareUserMappings,
                ComparePublications = original.ComparePublications,
                CompareSubscriptions = original.CompareSubscriptions,
                CompareStatistics = original.CompareStatistics,
                ComparePolicies = original.ComparePolicies,
                CompareCollations = original.CompareCollations,
                CompareSequences = original.CompareSequences,
                CompareOperators = original.CompareOperators,
                CompareForeignTables = original.CompareForeignTables,
                CompareAggregates = original.CompareAggregates,
                CompareRanges = original.CompareRanges,
                CompareSettings = original.CompareSettings,
                Stages = original.Stages.OrderBy(s => s.Order).Select(s => new PipelineStage
                {
                    ConnectionDetailsId = s.ConnectionDetailsId,
                    DatabaseName = s.DatabaseName,
                    SchemaName = s.SchemaName,
                    Label = s.Label,
                    Order = s.Order,
                }).ToList(),
            };

            // The copy and its stages are saved first so that copy.Stages holds identifiers for
            // SaveComparisons.
            m_Db.Pipelines.Add(copy);
            m_Db.SaveChanges();

            // The position map comes from the original's stages. The copies keep the same Order
            // values, so position i refers to the matching stage in both lists.
            var positionById = original.Stages.OrderBy(s => s.Order).Select((s, i) => new { s.PipelineStageId, Position = i })
                                   .ToDictionary(t => t.PipelineStageId, t => t.Position);

            // Turns the original comparisons into the position form a client sends, dropping any
            // with unknown stages. This sequence is only enumerated inside SaveComparisons, after
            // the copy has been saved.
            var incomingComparisons = (original.Comparisons ?? new List<PipelineComparison>()).Where(c => positionById.ContainsKey(c.XStageId) && positionById.ContainsKey(c.YStageId)).OrderBy(c => c.Order).Select(c => new PipelineComparison
            {
                XStageIndex = positionById[c.XStageId],
                YStageIndex = positionById[c.YStageId],
                Label = c.Label,
            });

            // The copy's comparisons point at the copy's own new stage rows, never at the
            // original's.
            SaveComparisons(copy.PipelineId, incomingComparisons, copy.Stages);

            return copy;
        }

        /**
         * Delete - Deletes an existing pipeline. The stages, comparisons and run history all
         * cascade when the pipeline is deleted.
         *
         * Id - The pipeline identifier.
         */
        public void Delete(int id)
        {
            // The stages, the runs and the runs' steps are loaded into the context along with the
            // pipeline before it is removed.
            var pipeline = m_Db.Pipelines
                .Include(p => p.Stages)
                .Include(p => p.Runs).ThenInclude(r => r.Steps)
                .FirstOrDefault(p => p.PipelineId == id);

            // An unknown id is a no-op rather than an error.
            if (pipeline == null)
            {
                return;
            }

            m_Db.Pipelines.Remove(pipeline);
            m_Db.SaveChanges();
        }

        /// <summary>
        /// Lists every run of one pipeline, newest first, with the stage and comparison snapshot
        /// kept on each run and the live status of each step.
        /// </summary>
        public object GetRuns(int pipelineId)
        {
            var runs = m_Db.PipelineRuns
                .AsNoTracking()
                .Where(r => r.PipelineId == pipelineId)
                .OrderByDescending(r => r.CreatedAt)
                .ToList();

            // The steps of all the runs are fetched in one query and then grouped by run in memory
            // below.
            var runIds = runs.Select(r => r.PipelineRunId).ToList();
            var steps = (
                from s in m_Db.PipelineRunSteps.AsNoTracking()
                where runIds.Contains(s.PipelineRunId)
                join c in m_Db.Comparisons on s.ComparisonResultId equals c.Id into cs
                from c in cs.DefaultIfEmpty()
                select new
                {
                    s.PipelineRunId,
                    s.StepIndex,
                    s.ComparisonResultId,
                    s.XLabel,
                    s.YLabel,
                    Status = c != null ? c.Status : null,
                    InProgress = c != null ? c.InProgress : false,
                    NumDifferent = c != null
                        ? m_Db.ComparisonModels.AsNoTracking()
                              .Count(m => m.ComparisonResultId == c.Id && m.Status != "Identical")
                        : 0
                }).ToList();

            // The snapshots are stored as JSON text and parsed into JArray values, so they are
            // sent as nested JSON rather than strings. A run without a snapshot gives null, and
            // JArray.Parse throws when the text is not a JSON array.
            return runs.Select(r => new
            {
                RunId = r.PipelineRunId,
                r.Status,
                CreatedAt = r.CreatedAt.ToLocalTime().ToString("o"),
                Stages = r.SerializedStages != null ? JArray.Parse(r.SerializedStages) : null,
                Comparisons = r.SerializedComparisons != null ? JArray.Parse(r.SerializedComparisons) : null,
                Steps = steps.Where(s => s.PipelineRunId == r.PipelineRunId).OrderBy(s => s.StepIndex).Select(s => new
                {
                    StepIndex = s.StepIndex,
                    ComparisonResultId = s.ComparisonResultId,
                    XLabel = s.XLabel,
                    YLabel = s.YLabel,
                    Status = s.Status,
                    InProgress = s.InProgress,
                    NumDifferent = s.NumDifferent,
                }),
            }).ToList();
        }

        /**
         * ClearRuns - Deletes the run history of a pipeline so that it becomes a clean slate.
         *
         * PipelineId - The pipeline identifier.
         */
        public void ClearRuns(int pipelineId)
        {
            // The steps are loaded with the runs so that they are tracked when the runs are
            // removed.
            var runs = m_Db.PipelineRuns
                .Include(r => r.Steps)
                .Where(r => r.PipelineId == pipelineId)
                .ToList();

            // A pipeline with no runs gives an empty list, and the save then writes nothing.
            m_Db.PipelineRuns.RemoveRange(runs);
            m_Db.SaveChanges();
        }

        /**
         * UpdateStagePositions - Persists the canvas positions of the stages.
         *
         * PipelineId - The pipeline identifier.
         * Positions - The store-assigned stage id and its x/y position on the canvas.
         */
        public void UpdateStagePositions(int pipelineId, StagePositionUpdate[] positions)
        {
            // A missing or empty list returns without querying or saving.
            if (positions == null || positions.Length == 0)
            {
                return;
            }

            // Only this pipeline's stages are loaded, so any id belonging to another pipeline
            // matches nothing and is ignored.
            var stages = m_Db.PipelineStages.Where(s => s.PipelineId == pipelineId).ToList();
            // When one stage id appears more than once, the last entry wins; for example, two
            // updates for id 7 apply only the second.
            var byId = positions.GroupBy(p => p.PipelineStageId).ToDictionary(g => g.Key, g => g.Last());

            foreach (var stage in stages)
            {
                // Stages not named in the list keep their current coordinates.
                if (byId.TryGetValue(stage.PipelineStageId, out var position))
                {
                    stage.CanvasX = position.CanvasX;
                    stage.CanvasY = position.CanvasY;
                }
            }

            m_Db.SaveChanges();
        }

        /**
         * ReorderStages - Re-writes the Order column of the stages to match the supplied id order.
         *
         * PipelineId - The pipeline identifier.
         * OrderedStageIds - The stage identifiers in their new execution order.
         */
        public void ReorderStages(int pipelineId, int[] orderedStageIds)
        {
            // Sets each listed stage's Order to its index in orderedStageIds. It then prunes the
            // latest run of steps whose pair of neighbouring stages is no longer the same, all in
            // one save.
            var stages = m_Db.PipelineStages.Where(s => s.PipelineId == pipelineId).ToList();

            // Snapshot existing adjacent pairs before the reorder (as IDs, not positions).
            var oldOrderedIds = stages.OrderBy(s => s.Order).Select(s => s.PipelineStageId).ToArray();

            // Apply new order.
            for (var i = 0; i < orderedStageIds.Length; i++)
            {
                // An id that is not in this pipeline leaves index i unassigned, and stages missing
                // from the list keep their previous Order.
                var stage = stages.FirstOrDefault(s => s.PipelineStageId == orderedStageIds[i]);

                if (stage != null)
                {
                    stage.Order = i;
                }
            }

            // Remove run steps whose boundary (left or right database) no longer exists at that position.
            var latestRun = m_Db.PipelineRuns
                .Where(r => r.PipelineId == pipelineId)
                .OrderByDescending(r => r.CreatedAt)
                .FirstOrDefault();

            // Only the newest run is pruned; older runs keep all their steps.
            if (latestRun != null)
            {
                // Step i compares the stages at positions i and i+1, and is kept only if both ids
                // are the same before and after the change. For example, going from [4, 5, 6] to
                // [5, 4, 6] turns step 0 from (4, 5) into (5, 4) and step 1 from (5, 6) into (4,
                // 6), so both are removed.
                var orphanedSteps = m_Db.PipelineRunSteps
                    .Where(s => s.PipelineRunId == latestRun.PipelineRunId)
                    .ToList()
                    .Where(step =>
                    {
                        var i = step.StepIndex;
                        // An index past the end of either list is padded with -1. A step whose
                        // pair gains or loses a neighbour therefore counts as changed.
                        var oldLeft  = i     < oldOrderedIds.Length ? oldOrderedIds[i]     : -1;
                        var oldRight = i + 1 < oldOrderedIds.Length ? oldOrderedIds[i + 1] : -1;
                        // The new pair is read straight from orderedStageIds, as supplied, not
                        // from the Order values set above.
                        var newLeft  = i     < orderedStageIds.Length ? orderedStageIds[i]     : -1;
                        var newRight = i + 1 < orderedStageIds.Length ? orderedStageIds[i + 1] : -1;
                        return oldLeft != newLeft || oldRight != newRight;
                    })
                    .ToList();

                // A run still in progress keeps its status; otherwise losing any step marks it
                // Partial.
                if (orphanedSteps.Any() && latestRun.Status != "InProgress")
                {
                    latestRun.Status = "Partial";
                }

                m_Db.PipelineRunSteps.RemoveRange(orphanedSteps);
            }

            // The new Order values, the run status and the removed steps are written together in
            // this one save.
            m_Db.SaveChanges();
        }

        /**
         * AddStage - Adds a stage to the end of a pipeline and returns the stages in order.
         */
        public object AddStage(int pipelineId, PipelineStage stage)
        {
            // Adds the stage after the highest existing Order. With Orders 0, 1 and 4 the new
            // stage gets 5, and in an empty pipeline it gets 0.
            var existing = m_Db.PipelineStages.Where(s => s.PipelineId == pipelineId).ToList();
            var maxOrder = existing.Count == 0 ? -1 : existing.Max(s => s.Order);

            // Resetting the id makes the database assign a new one, even when the client sent an
            // id.
            stage.PipelineStageId = 0;
            stage.PipelineId = pipelineId;
            stage.Order = maxOrder + 1;
            // A null label, database or schema name is stored as an empty string.
            stage.Label = stage.Label ?? string.Empty;
            stage.DatabaseName = stage.DatabaseName ?? string.Empty;
            stage.SchemaName = stage.SchemaName ?? string.Empty;
            m_Db.PipelineStages.Add(stage);
            m_Db.SaveChanges();

            // Returns the freshly queried stage list, so the caller sees the new stage's
            // identifier.
            return StagesDto(pipelineId);
        }

        /**
         * DeleteStage - Deletes a stage from a pipeline and re-densifies the Order column.
         */
        public object DeleteStage(int pipelineId, int stageId)
        {
            // The stages are loaded in Order so that the renumbering below keeps their relative
            // order.
            var stages = m_Db.PipelineStages.Where(s => s.PipelineId == pipelineId).OrderBy(s => s.Order).ToList();

            // The stage count is checked before the id is looked up, so a pipeline with 2 or fewer
            // stages throws even for an id that is not among them.
            if (stages.Count <= 2)
            {
                throw new InvalidOperationException("A pipeline needs at least 2 stages");
            }

            var target = stages.FirstOrDefault(s => s.PipelineStageId == stageId);

            // An id not found among this pipeline's stages changes nothing and returns the current
            // list.
            if (target == null)
            {
                return StagesDto(pipelineId);
            }

            // The ids in their old order are captured before removal, for the step comparison
            // below.
            var oldOrderedIds = stages.Select(s => s.PipelineStageId).ToArray();

            // The stage is removed both from the local list, which drives the renumbering, and
            // from the context, which deletes the row.
            stages.Remove(target);
            m_Db.PipelineStages.Remove(target);

            // The remaining stages are renumbered densely; for example, Orders 0, 1, 2 and 3 with
            // position 1 deleted become 0, 1 and 2.
            for (var i = 0; i < stages.Count; i++)
            {
                stages[i].Order = i;
            }

            // Delete all comparisons that reference the removed stage.
            var comparisonsToDelete = m_Db.PipelineComparisons
                .Where(c => c.PipelineId == pipelineId && (c.XStageId == stageId || c.YStageId == stageId))
                .ToList();
            // These comparisons are removed in the same save as the stage they point at.
            m_Db.PipelineComparisons.RemoveRange(comparisonsToDelete);

            // Remove run steps whose boundary (left or right database) no longer exists at that position.
            var newOrderedIds = stages.Select(s => s.PipelineStageId).ToArray();

            var latestRun = m_Db.PipelineRuns
                .Where(r => r.PipelineId == pipelineId)
                .OrderByDescending(r => r.CreatedAt)
                .FirstOrDefault();

            if (latestRun != null)
            {
                // The same check as in ReorderStages. Going from [4, 5, 6, 7] to [4, 6, 7] changes
                // step 0 from (4, 5) to (4, 6), step 1 from (5, 6) to (6, 7) and step 2 from (6,
                // 7) to (7, -1), so every step from the deleted position onward is removed.
                var orphanedSteps = m_Db.PipelineRunSteps
                    .Where(s => s.PipelineRunId == latestRun.PipelineRunId)
                    .ToList()
                    .Where(step =>
                    {
                        var i = step.StepIndex;
                        var oldLeft  = i     < oldOrderedIds.Length ? oldOrderedIds[i]     : -1;
                        var oldRight = i + 1 < oldOrderedIds.Length ? oldOrderedIds[i + 1] : -1;
                        var newLeft  = i     < newOrderedIds.Length ? newOrderedIds[i]     : -1;
                        var newRight = i + 1 < newOrderedIds.Length ? newOrderedIds[i + 1] : -1;
                        return oldLeft != newLeft || oldRight != newRight;
                    })
                    .ToList();

                // A run still in progress keeps its status; otherwise losing any step marks it
                // Partial.
                if (orphanedSteps.Any() && latestRun.Status != "InProgress")
                {
                    latestRun.Status = "Partial";
                }

                m_Db.PipelineRunSteps.RemoveRange(orphanedSteps);
            }

            // The stage deletion, the renumbering, the comparison removals and the run pruning are
            // all written in this one save.
            m_Db.SaveChanges();

            return StagesDto(pipelineId);
        }

        /// <summary>
        /// Builds the stage list that AddStage and DeleteStage return. It uses the same fields as
        /// Get's stages, wrapped under a "stages" key and materialized by the ToList inside.
        /// </summary>
        private object StagesDto(int pipelineId)
        {
            var stages = m_Db.PipelineStages.AsNoTracking()
                .Include(s => s.ConnectionDetails)
                .Where(s => s.PipelineId == pipelineId).OrderBy(s => s.Order);

            return new
            {
                stages = stages.Select(s => new
                {
                    PipelineStageId = s.PipelineStageId,
                    Label = s.Label,
                    Order = s.Order,
                    DatabaseName = s.DatabaseName,
                    SchemaName = s.SchemaName,
                    ConnectionDetailsId = s.ConnectionDetailsId,
                    CanvasX = s.CanvasX,
                    CanvasY = s.CanvasY,
                    connectionName = s.ConnectionDetails != null ? s.ConnectionDetails.Name : null,
                }).ToList()
            };
        }

        /**
         * GetRun - Returns a single run by its identifier.
         */
        public object GetRun(int runId)
        {
            // Returns one run with its snapshot and steps, or null for an unknown id.
            var run = m_Db.PipelineRuns.AsNoTracking()
                .FirstOrDefault(r => r.PipelineRunId == runId);

            if (run == null)
            {
                return null;
            }

            // The same left join as in GetRuns, restricted to one run and ordered by StepIndex in
            // the query itself.
            var steps = (
                from s in m_Db.PipelineRunSteps.AsNoTracking()
                where s.PipelineRunId == runId
                join c in m_Db.Comparisons on s.ComparisonResultId equals c.Id into cs
                from c in cs.DefaultIfEmpty()
                select new
                {
                    s.PipelineRunStepId,
                    s.StepIndex,
                    s.ComparisonResultId,
                    s.XLabel,
                    s.YLabel,
                    Status = c != null ? c.Status : null,
                    InProgress = c != null ? c.InProgress : false,
                    NumDifferent = c != null
                        ? m_Db.ComparisonModels.AsNoTracking()
                              .Count(m => m.ComparisonResultId == c.Id && m.Status != "Identical")
                        : 0
                }).OrderBy(s => s.StepIndex).ToList();

            // The snapshots are parsed as in GetRuns: a null column gives null, and text that is
            // not a JSON array makes JArray.Parse throw.
            var stages = run.SerializedStages != null ? JArray.Parse(run.SerializedStages) : null;
            var comparisons = run.SerializedComparisons != null ? JArray.Parse(run.SerializedComparisons) : null;

            return new
            {
                RunId = run.PipelineRunId,
                run.Status,
                CreatedAt = run.CreatedAt.ToLocalTime().ToString("o"),
                Stages = stages,
                Comparisons = comparisons,
                Steps = steps.Select(s => new
                {
                    StepIndex = s.StepIndex,
                    ComparisonResultId = s.ComparisonResultId,
                    XLabel = s.XLabel,
                    YLabel = s.YLabel,
                    Status = s.Status,
                    InProgress = s.InProgress,
                    NumDifferent = s.NumDifferent,
                }),
            };
        }
    }
}
