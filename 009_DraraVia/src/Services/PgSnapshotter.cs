/*
 * Reads a database catalog into a PgCatalog at three scopes. The full snapshot is governed by the
 * caller's options. The relation snapshot uses a fixed set of eight readers, and the
 * data-comparison snapshot adds five rule, sequence and view readers to the same eight. Each
 * method builds its connection from the same details, attaching a certificate callback when a cert
 * file is set. Each checks cancellation once before opening and returns an empty catalog if
 * cancelled. Only the full snapshot can spread the work across several connections.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Catalogs;
using CatalogBuilders;
using Comparison.Comparers;
using Snapshotting;
using Npgsql;
using DraraVia.Models;

namespace DraraVia.Services;

public class PgSnapshotter : ISnapshotter
{
    /// <summary>
    /// The caller's snapshotOptions object is modified: the role and database flags are set to true
    /// and stay set after the method returns.
    /// </summary>
    public PgCatalog TakeSnapshot(ConnectionDetails connectionDetails, SnapshotOptions snapshotOptions,
        string? databaseName = null, string? schemaName = null,
        Action<string>? progressReporter = null, Func<bool>? shouldCancel = null)
    {
        progressReporter ??= _ => { };
        shouldCancel     ??= () => false;

        // Cancelling before connecting returns an empty catalog instead of throwing.
        if (shouldCancel()) return new PgCatalog();

        progressReporter($"Connecting to {connectionDetails.Name}");

        var queries = new Queries(snapshotOptions, schemaName ?? "");
        // A stored snapshot names its objects' owners from pg_roles and holds its database (the create scripters
        // of its objects, its cluster); whether roles and databases are compared stays with the comparison's options.
        snapshotOptions.ObjectsToInclude.CompareRoles = true;
        snapshotOptions.ObjectsToInclude.CompareDatabases = true;
        var builder = new CatalogBuilders.CatalogBuilder(queries,
            snapshotOptions.ObjectsToInclude);

        // Values below 1 are clamped; for example, 0 becomes 1 and takes the single-connection
        // path.
        var parallel = snapshotOptions.MaxParallelConnections < 1
            ? 1 : snapshotOptions.MaxParallelConnections;

        // Each call builds a new, unopened connection with the same database override and
        // certificate callback. In parallel mode the builder calls this function itself.
        NpgsqlConnection CreateConn()
        {
            var c = new NpgsqlConnection(connectionDetails.ToConnectionString(databaseName));
            if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
            {
                c.ProvideClientCertificatesCallback = certs =>
                    certs.Add(new X509Certificate2(connectionDetails.CertFile!));
            }
            return c;
        }

        if (parallel > 1)
        {
            // Read the server version once; the builder opens its own connections.
            Version version;
            // The version is read from a short-lived connection that is disposed before the
            // parallel build begins.
            using (var tempConn = CreateConn())
            {
                tempConn.Open();
                version = tempConn.PostgreSqlVersion;
            }

            return builder.BuildParallel(CreateConn, version, parallel, progressReporter, shouldCancel);
        }

        using var conn = CreateConn();
        conn.Open();
        return builder.Build(conn, conn.PostgreSqlVersion, progressReporter, shouldCancel);
    }

    /// <summary>
    /// Lightweight snapshot that reads only constraints, ordinary tables, inheritance,
    /// table attributes, FK referenced columns, index definitions and operator classes.
    /// </summary>
    public PgCatalog TakeSnapshotOfRelations(ConnectionDetails connectionDetails,
        SnapshotOptions snapshotOptions, string? databaseName = null,
        Action<string>? progressReporter = null, Func<bool>? shouldCancel = null)
    {
        progressReporter ??= _ => { };
        shouldCancel     ??= () => false;

        // The connection is created before the cancel check but is opened only afterwards, so a
        // cancelled call disposes a connection that was never opened.
        using var conn = new NpgsqlConnection(connectionDetails.ToConnectionString(databaseName));
        progressReporter($"Connecting to {connectionDetails.Name}");
        if (shouldCancel()) return new PgCatalog();

        if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
            conn.ProvideClientCertificatesCallback = certs =>
                certs.Add(new X509Certificate2(connectionDetails.CertFile!));

        conn.Open();

        var queries = new Queries(snapshotOptions, "");

        // The reader list is fixed and ignores snapshotOptions.ObjectsToInclude; the options only
        // shape the queries. The entries run in the order listed.
        var readers = new IObjectReader[]
        {
            new ObjectReader<PgConstraint>(queries, "pg_constraint"),
            new ObjectReader<Catalogs.V2.PgClassOrdinaryTable>(queries, "ordinary tables"),
            new ObjectReader<PgInheritance>(queries, "pg_inheritance"),
            new ObjectReader<Catalogs.V2.PgOrdinaryTableAttribute>(queries, "ordinary attributes"),
            new ObjectReader<PgFkReferencedColumn>(queries, "fk referenced columns"),
            new ObjectReader<Catalogs.V2.PgClassIndex>(queries, "indexes"),
            new ObjectReader<Catalogs.V2.PgClassIndexAttribute>(queries, "index attributes"),
            new ObjectReader<PgOpClass>(queries, "pg_opclass"),
        };

        // Unlike TakeSnapshot, this builder receives explicit readers and no filter.
        var builder = new CatalogBuilders.CatalogBuilder(readers);
        return builder.Build(conn, conn.PostgreSqlVersion, progressReporter, shouldCancel);
    }

    /// <summary>
    /// Snapshot for data comparison sessions. Reads the same relation objects as
    /// TakeSnapshotOfRelations plus rule table dependencies, sequence ownerships,
    /// views, view dependencies and view attributes.
    /// </summary>
    public PgCatalog TakeSnapshotForDataComparison(ConnectionDetails connectionDetails,
        SnapshotOptions snapshotOptions, string? databaseName = null,
        Action<string>? progressReporter = null, Func<bool>? shouldCancel = null)
    {
        progressReporter ??= _ => { };
        shouldCancel     ??= () => false;

        using var conn = new NpgsqlConnection(connectionDetails.ToConnectionString(databaseName));
        progressReporter($"Connecting to {connectionDetails.Name}");
        if (shouldCancel()) return new PgCatalog();

        if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
            conn.ProvideClientCertificatesCallback = certs =>
                certs.Add(new X509Certificate2(connectionDetails.CertFile!));

        conn.Open();

        var queries = new Queries(snapshotOptions, "");

        // The first eight readers repeat TakeSnapshotOfRelations exactly, so a change to one list
        // needs the same change in the other.
        var readers = new IObjectReader[]
        {
            new ObjectReader<PgConstraint>(queries, "pg_constraint"),
            new ObjectReader<Catalogs.V2.PgClassOrdinaryTable>(queries, "ordinary tables"),
            new ObjectReader<PgInheritance>(queries, "pg_inheritance"),
            new ObjectReader<Catalogs.V2.PgOrdinaryTableAttribute>(queries, "ordinary attributes"),
            new ObjectReader<PgFkReferencedColumn>(queries, "fk referenced columns"),
            new ObjectReader<Catalogs.V2.PgClassIndex>(queries, "indexes"),
            new ObjectReader<Catalogs.V2.PgClassIndexAttribute>(queries, "index attributes"),
            new ObjectReader<PgOpClass>(queries, "pg_opclass"),
            new ObjectReader<RuleTableDependency>(queries, "rule dependencies"),
            new ObjectReader<SequenceOwnership>(queries, "sequence ownerships"),
            new ObjectReader<Catalogs.V2.PgClassView>(queries, "views"),
            new ObjectReader<ViewDependency>(queries, "view dependencies"),
            new ObjectReader<Catalogs.V2.PgViewAttribute>(queries, "view attributes"),
        };

        // The build runs on the single connection opened above, and that connection is disposed
        // when the method returns.
        var builder = new CatalogBuilders.CatalogBuilder(readers);
        return builder.Build(conn, conn.PostgreSqlVersion, progressReporter, shouldCancel);
    }
}
