/*
 * Runs row-level data comparisons between two PostgreSQL databases, x and y, and builds the list
 * of table and view pairs that can be compared. CreateDataComparison takes either a sequential
 * path, where one x and y connection pair serves every table, or a parallel path, where worker
 * tasks each open their own pair, take tables from a shared queue and hand buffered results to the
 * calling thread, which alone invokes the output callbacks. Both paths order the work by row
 * estimates read from pg_class on the x database. Both drop difference rows according to each
 * comparable's Ignore* flags before saving them. GetDraftComparisonOptions pairs tables and views
 * from two catalog snapshots by name and keeps only pairs found on both sides.
 */
using Comparison;
using Comparison.Comparers;
using DataCompare;
using Npgsql;
using ScriptPlanning;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DraraVia.Services
{
    /// <summary>
    /// A candidate pair for the user to pick from; the Create delegates defer building the relation
    /// objects until a pair is actually chosen.
    /// </summary>
    public class DraftDataComparablePair
    {
        public System.Func<DatabaseObjects.IRelation> CreateX { get; set; }
        public string XSchemaName { get; set; }
        public string XName { get; set; }
        public System.Func<DatabaseObjects.IRelation> CreateY { get; set; }
        public string YSchemaName { get; set; }
        public string YName { get; set; }
        public string SourceType { get; set; } // "table" or "view"
    }

    public class PgDataComparisonCreator : IDataComparisonCreator
    {
        /// <summary>
        /// Null callbacks are replaced with no-ops so both paths can call them without checks.
        /// </summary>
        public void CreateDataComparison(
            IList<DataCompare.DataComparable> dataComparables,
            string xConnectionDetails,
            string yConnectionDetails,
            System.Action<DataCompare.DataComparison> newDataComparison,
            System.Action<DataCompare.DataComparison> dataComparisonComplete,
            System.Action<DataCompare.DataRowDifference, DataCompare.DataComparison> saveDataDifferenceRow,
            System.Action<string> progressReporter = null,
            System.Func<bool> shouldCancel = null,
            int maxParallelConnections = 1)
        {
            progressReporter = progressReporter ?? (_ => { });
            shouldCancel = shouldCancel ?? (() => false);

            // The parallel path needs more than one allowed connection and more than one table;
            // for example, maxParallelConnections 4 with a single comparable still runs
            // sequentially.
            if (maxParallelConnections <= 1 || dataComparables.Count <= 1)
            {
                CompareSequential(dataComparables, xConnectionDetails, yConnectionDetails,
                    newDataComparison, dataComparisonComplete, saveDataDifferenceRow,
                    progressReporter, shouldCancel);
            }
            else
            {
                CompareParallel(dataComparables, xConnectionDetails, yConnectionDetails,
                    newDataComparison, dataComparisonComplete, saveDataDifferenceRow,
                    progressReporter, shouldCancel, maxParallelConnections);
            }
        }

        private static void CompareSequential(
            IList<DataCompare.DataComparable> dataComparables,
            string xConnectionDetails,
            string yConnectionDetails,
            System.Action<DataCompare.DataComparison> newDataComparison,
            System.Action<DataCompare.DataComparison> dataComparisonComplete,
            System.Action<DataCompare.DataRowDifference, DataCompare.DataComparison> saveDataDifferenceRow,
            System.Action<string> progressReporter,
            System.Func<bool> shouldCancel)
        {
            // Smallest first; all tables share one x and one y connection.
            dataComparables = OrderSmallestFirst(dataComparables, xConnectionDetails);
            // Both connections stay open for the whole loop and are disposed only when the method
            // returns.
            using var xConnection = new NpgsqlConnection(xConnectionDetails);
            using var yConnection = new NpgsqlConnection(yConnectionDetails);
            xConnection.Open();
            yConnection.Open();
            // A single comparer is reused for every table because it is bound to the two open
            // connections.
            var comparer = new DataComparer(new DataReaderFactory(xConnection), new DataReaderFactory(yConnection));
            foreach (var dc in dataComparables)
            {
                // Cancellation is checked between tables, and the comparer also receives
                // shouldCancel so it can stop within a table.
                if (shouldCancel()) break;
                // Each comparable is passed alone so the row filter below can capture that table's
                // own Ignore* flags.
                comparer.Compare(new[] { dc }, shouldCancel: shouldCancel,
                    progressReporter: progressReporter,
                    onNewDataComparison: newDataComparison,
                    onDataComparisonComplete: dataComparisonComplete,
                    onDataRowDifference: (r, c) =>
                    {
                        // Honor the per-table Ignore* filters.
                        if (ShouldPersist(r, dc)) saveDataDifferenceRow(r, c);
                    });
            }
        }

        private static void CompareParallel(
            IList<DataCompare.DataComparable> dataComparables,
            string xConnectionDetails,
            string yConnectionDetails,
            System.Action<DataCompare.DataComparison> newDataComparison,
            System.Action<DataCompare.DataComparison> dataComparisonComplete,
            System.Action<DataCompare.DataRowDifference, DataCompare.DataComparison> saveDataDifferenceRow,
            System.Action<string> progressReporter,
            System.Func<bool> shouldCancel,
            int degree)
        {
            // The small-first count is twice the degree but at least 8; degree 3 gives 8, and
            // degree 6 gives 12.
            var queue = new ConcurrentQueue<DataCompare.DataComparable>(
                OrderForCadence(dataComparables, xConnectionDetails, System.Math.Max(degree * 2, 8)));

            // Never run more workers than there are tables to compare.
            // Spawning extra workers just opens idle connections.
            degree = System.Math.Min(degree, queue.Count);

            // Producer/consumer: N workers produce completed comparisons into this
            // bounded buffer and the calling thread consumes it. The output Action<>
            // delegates are invoked ONLY on the calling thread.
            using var completed = new BlockingCollection<TableResult>(boundedCapacity: degree * 2);
            // Cancelled by the consumer's finally block so workers stop dequeuing and any worker
            // blocked in completed.Add is released.
            using var consumerStopped = new System.Threading.CancellationTokenSource();
            // Worker exceptions are collected here and rethrown on the calling thread after every
            // worker has stopped.
            var workerErrors = new ConcurrentQueue<System.Exception>();

            var workers = new Task[degree];
            for (int i = 0; i < degree; i++)
            {
                // Each worker owns its own connection pair and comparer, so no connection is
                // shared across threads.
                workers[i] = Task.Run(() =>
                {
                    try
                    {
                        using var xConnection = new NpgsqlConnection(xConnectionDetails);
                        using var yConnection = new NpgsqlConnection(yConnectionDetails);
                        xConnection.Open(); yConnection.Open();
                        var comparer = new DataComparer(new DataReaderFactory(xConnection), new DataReaderFactory(yConnection));

                        // Both stop signals are checked before dequeuing, so a stopping worker
                        // does not take a table it will not compare.
                        while (!shouldCancel() && !consumerStopped.IsCancellationRequested && queue.TryDequeue(out var dc))
                        {
                            // All difference rows of one table are held in memory until the
                            // consumer writes them out.
                            var result = new TableResult();
                            // Both the start and completion callbacks store the comparison, so the
                            // buffer ends up with the last object the comparer reported.
                            comparer.Compare(
                            new[] { dc },
                            progressReporter: null,
                            onNewDataComparison: c => result.Comparison = c,
                            onDataComparisonComplete: c => result.Comparison = c,
                            onDataRowDifference: (r, _) =>
                            {
                                // Honor the per-table Ignore* filters.
                                if (!ShouldPersist(r, dc)) return;
                                // Only this worker touches this list until the result is handed to
                                // the consumer.
                                result.Rows.Add(r);
                            },
                            shouldCancel: () => shouldCancel() || consumerStopped.IsCancellationRequested);

                            // A null comparison means the comparer reported nothing for this
                            // table, so nothing is handed over; Add throws
                            // OperationCanceledException once the consumer has stopped, which the
                            // filtered catch below swallows.
                            if (result.Comparison != null)
                                completed.Add(result, consumerStopped.Token);   // blocks only if consumer is slow
                        }
                    }
                    catch (System.OperationCanceledException) when (consumerStopped.IsCancellationRequested)
                    {
                    }
                    catch (System.Exception ex)
                    {
                        // The faulting worker exits; the remaining workers keep draining the
                        // queue.
                        workerErrors.Enqueue(ex);
                    }
                });
            }

            // Close the channel once every worker has finished, so the consumer below naturally ends.
            var allWorkersDone = Task.Run(() =>
            {
                // CompleteAdding sits in finally so the consumer's loop always ends, even if
                // waiting on the workers throws.
                try { Task.WaitAll(workers); }
                finally { completed.CompleteAdding(); }
            });

            // Consumer on the calling thread.
            try
            {
                // Blocks until a result arrives or adding is complete; results come in completion
                // order, not queue order.
                foreach (TableResult tr in completed.GetConsumingEnumerable())
                {
                    // Breaking out leaves unwritten results in the buffer; the finally block then
                    // stops the workers.
                    if (shouldCancel()) break;
                    // Falls back to the y object's name when the comparison has no x object.
                    progressReporter("Writing " + (tr.Comparison.XObject?.Name ?? tr.Comparison.YObject?.Name));
                    newDataComparison(tr.Comparison);
                    foreach (var r in tr.Rows) saveDataDifferenceRow(r, tr.Comparison);
                    dataComparisonComplete(tr.Comparison);
                }
            }
            finally
            {
                // Cancelling before waiting matters: if the consumer broke early with a full
                // buffer, workers blocked in Add would otherwise never finish and the wait would
                // hang.
                consumerStopped.Cancel();
                allWorkersDone.Wait();
            }

            // If a worker faulted, fail the job instead of finishing with missing tables.
            if (workerErrors.TryDequeue(out System.Exception firstError))
            {
                // Only the first collected error is attached as the inner exception; results
                // already written by the consumer stay written.
                throw new System.Exception("A parallel data-comparison worker failed.", firstError);
            }
        }

        /// <summary>
        /// OnlyInY counts as a deleted row and OnlyInX as a new row; any status not listed here is
        /// always kept.
        /// </summary>
        private static bool ShouldPersist(DataCompare.DataRowDifference r, DataCompare.DataComparable dc)
        {
            if (dc.IgnoreIdenticalRows && r.DataDiffStatus == DataCompare.DataDiffStatus.Identical) return false;
            if (dc.IgnoreDeletedRows   && r.DataDiffStatus == DataCompare.DataDiffStatus.OnlyInY)  return false;
            if (dc.IgnoreNewRows       && r.DataDiffStatus == DataCompare.DataDiffStatus.OnlyInX)  return false;
            if (dc.IgnoreDifferentRows && r.DataDiffStatus == DataCompare.DataDiffStatus.Different) return false;
            return true;
        }

        // Per-table result buffer handed from a worker to the consumer.
        private sealed class TableResult
        {
            /// <summary>
            /// Set by the worker's comparer callbacks; it stays null if the comparer never reported
            /// the table.
            /// </summary>
            public DataCompare.DataComparison Comparison;
            public List<DataCompare.DataRowDifference> Rows = new List<DataCompare.DataRowDifference>();
        }
        
        // --- Cost-aware scheduling ------------------------------------------------
        //
        // Cost is estimated from pg_class.reltuples (a planner statistic) instead of
        // COUNT(*) queries. Tables are matched by schema-qualified name.
        private static Dictionary<string, double> ProbeRowCounts(string xConnectionDetails)
        {
            // Keys are "schema.name" and are matched case-insensitively.
            var sizes = new Dictionary<string, double>(System.StringComparer.OrdinalIgnoreCase);
            // Any failure, including one partway through reading, returns whatever was collected
            // so far, possibly nothing.
            try
            {
                using var connection = new NpgsqlConnection(xConnectionDetails);
                connection.Open();
                using var cmd = connection.CreateCommand();
                // Tables (r/p) and matviews (m) carry reltuples; views don't.
                cmd.CommandText =
                    "SELECT n.nspname, c.relname, c.reltuples FROM pg_class c " +
                    "JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind IN ('r','p','m')";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // reltuples is a real column, hence GetFloat; negative values are clamped to
                    // zero in EstimatedRows.
                    sizes[reader.GetString(0) + "." + reader.GetString(1)] = reader.GetFloat(2);
                }
            }
            catch
            {
                // Statistics unavailable → no cost signal, keep original order.
            }
            return sizes;
        }

        /// <summary>
        /// Relations with no statistics entry, such as plain views, count as 0 rows and therefore
        /// sort among the smallest.
        /// </summary>
        private static double EstimatedRows(Dictionary<string, double> sizes, DataCompare.DataComparable d)
        {
            // The x object's name is preferred; the y object's name is used only when x is absent.
            DatabaseObjects.IRelation o = d.XObject ?? d.YObject;
            if (o == null || !sizes.TryGetValue(o.SchemaName + "." + o.Name, out double n)) return 0;
            return System.Math.Max(n, 0);
        }

        // Smallest first. Used by the sequential path.
        private static List<DataCompare.DataComparable> OrderSmallestFirst(
            IList<DataCompare.DataComparable> comparables, string xConnectionDetails)
        {
            var sizes = ProbeRowCounts(xConnectionDetails);
            // Without statistics the caller's order is kept unchanged.
            if (sizes.Count == 0) return comparables.ToList();
            return comparables.OrderBy(d => EstimatedRows(sizes, d)).ToList();
        }

        // The smallest tables start first, then the rest run largest first.
        private static List<DataCompare.DataComparable> OrderForCadence(
            IList<DataCompare.DataComparable> comparables, string xConnectionDetails, int smallFirstCount)
        {
            // With 12 tables and a small-first count of 8, the 8 smallest run in ascending order,
            // then the remaining 4 in descending order.
            var sizes = ProbeRowCounts(xConnectionDetails);
            if (sizes.Count == 0) return comparables.ToList();

            var byCostAsc = comparables.OrderBy(d => EstimatedRows(sizes, d)).ToList();
            // When every table fits in the small-first head, the result is simply ascending.
            if (byCostAsc.Count <= smallFirstCount) return byCostAsc;

            var head = byCostAsc.Take(smallFirstCount);
            var tail = byCostAsc.Skip(smallFirstCount).OrderByDescending(d => EstimatedRows(sizes, d));
            return head.Concat(tail).ToList();
        }

        /// <summary>
        /// Schema names, when given, are passed to the getters and applied again as an exact match
        /// on SchemaName.
        /// </summary>
        public IEnumerable<DraftDataComparablePair> GetDraftComparisonOptions(
            Catalogs.PgCatalog snapshotOfX,
            Catalogs.PgCatalog snapshotOfY,
            string schemaX = null,
            string schemaY = null)
        {
            var pairer = new Pairer();
            // Schema names take part in matching only when neither schema is given; with a schema
            // on either side, pairing is by name alone, so table t in schema a pairs with t in
            // schema b.
            bool includeSchemaName = string.IsNullOrWhiteSpace(schemaX) && string.IsNullOrWhiteSpace(schemaY);
            var results = new List<DraftDataComparablePair>();

            // Tables
            var xTables = ScriptPlanning.TablesGetter.GetTables(snapshotOfX, schemaX);
            if (!string.IsNullOrWhiteSpace(schemaX)) xTables = xTables.Where(t => t.SchemaName == schemaX).ToList();
            var yTables = ScriptPlanning.TablesGetter.GetTables(snapshotOfY, schemaY);
            if (!string.IsNullOrWhiteSpace(schemaY)) yTables = yTables.Where(t => t.SchemaName == schemaY).ToList();
            
            var tableComparer = GetObjectNameComparer<DatabaseObjects.ITable>(includeSchemaName);
            // Pairs whose object is missing on either side are dropped, because only relations
            // present in both databases can be data-compared.
            var paired = pairer.Pair(xTables, yTables, tableComparer).Where(p => p.Item1 != null && p.Item2 != null);
            
            foreach (var pair in paired)
            {
                // Copied into per-iteration locals that the Create delegates capture.
                var x = pair.Item1;
                var y = pair.Item2;
                results.Add(new DraftDataComparablePair
                {
                    CreateX = () => x.CreateObject(),
                    XSchemaName = x.SchemaName,
                    XName = x.Name,
                    CreateY = () => y.CreateObject(),
                    YSchemaName = y.SchemaName,
                    YName = y.Name,
                    SourceType = "table"
                });
            }

            // Views
            var xViews = ScriptPlanning.ViewsGetter.GetViews(snapshotOfX, schemaX);
            // Views go through the same filtering and pairing as tables, with a separate comparer
            // typed for views.
            if (!string.IsNullOrWhiteSpace(schemaX)) xViews = xViews.Where(v => v.SchemaName == schemaX).ToList();
            var yViews = ScriptPlanning.ViewsGetter.GetViews(snapshotOfY, schemaY);
            if (!string.IsNullOrWhiteSpace(schemaY)) yViews = yViews.Where(v => v.SchemaName == schemaY).ToList();
            
            var viewComparer = GetObjectNameComparer<DatabaseObjects.IView>(includeSchemaName);
            var pairedViews = pairer.Pair(xViews, yViews, viewComparer).Where(p => p.Item1 != null && p.Item2 != null);
            
            foreach (var pair in pairedViews)
            {
                var x = pair.Item1;
                var y = pair.Item2;
                results.Add(new DraftDataComparablePair
                {
                    CreateX = () => x.CreateObject(),
                    XSchemaName = x.SchemaName,
                    XName = x.Name,
                    CreateY = () => y.CreateObject(),
                    YSchemaName = y.SchemaName,
                    YName = y.Name,
                    SourceType = "view"
                });
            }

            return results;
        }

        /// <summary>
        /// Chooses schema-qualified or plain-name equality for pairing.
        /// </summary>
        private System.Collections.Generic.IEqualityComparer<DatabaseObjectCreator<T>> GetObjectNameComparer<T>(bool includeSchemaName = true) where T : DatabaseObjects.INameable
        {
            if (includeSchemaName)
            {
                return new FullyQualifiedNameComparer<DatabaseObjectCreator<T>>();
            }
            return new NameComparer<DatabaseObjectCreator<T>>();
        }
    }
}
