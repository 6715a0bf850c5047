/*
 * Declares taking catalog snapshots of a connection in three ways; only the general method can
 * also be narrowed to one schema. The other two, for relations and for data comparison, take just
 * a database name. All take snapshot options and optional progress and cancellation callbacks.
 */
using System;
using Catalogs;
using Comparison.Comparers;
using DraraVia.Models;

namespace DraraVia.Services;

public interface ISnapshotter
{
    public PgCatalog TakeSnapshot(ConnectionDetails connectionDetails,
        SnapshotOptions snapshotOptions,
        string databaseName = null, string schemaName = null,
        Action<string> progressReporter = null,
        Func<bool> shouldCancel = null);

    public PgCatalog TakeSnapshotOfRelations(ConnectionDetails connectionDetails,
        SnapshotOptions snapshotOptions,
        string databaseName = null, Action<string> progressReporter = null, Func<bool> shouldCancel = null);

    public PgCatalog TakeSnapshotForDataComparison(ConnectionDetails connectionDetails,
        SnapshotOptions snapshotOptions,
        string databaseName = null, Action<string> progressReporter = null, Func<bool> shouldCancel = null);
}
