/*
 * Declares a data comparison between two connection strings over a list of comparables, reporting
 * through callbacks when each comparison starts and finishes and when each differing row is found,
 * using at most maxParallelConnections connections, one by default.
 */
using System.Collections.Generic;
using Catalogs;
using DataCompare;

namespace DraraVia.Services;

public interface IDataComparisonCreator
{
    public void CreateDataComparison(
        IList<DataComparable> dataComparables, 
        string xConnectionDetails,
        string yConnectionDetails,
        System.Action<DataCompare.DataComparison> newDataComparison,
        System.Action<DataCompare.DataComparison> dataComparisonComplete,
        System.Action<DataCompare.DataRowDifference, DataComparison> saveDataDifferenceRow,
        System.Action<string> progressReporter = null,
        System.Func<bool> shouldCancel = null,
        int maxParallelConnections = 1
    );

    /// <summary>
    /// Offers draft pairs of comparables from two catalogs, optionally limited to one schema on
    /// each side.
    /// </summary>
    public IEnumerable<DraftDataComparablePair> GetDraftComparisonOptions(
        PgCatalog snapshotOfX,
        PgCatalog snapshotOfY, string schemaX = null, string schemaY = null);
}
