/*
 * Lists the connectable, non-template databases on a PostgreSQL server and counts user objects in
 * each one. GetDatabaseList uses one connection, sorts the names and reports failures through
 * ErrorMessage rather than throwing. GetDatabaseObjectCounts reuses that list, then opens a
 * separate connection per database in parallel, at most eight at a time, and runs a single
 * counting query in each. A database whose count fails is logged and left out of the result.
 */
using System.Collections.Generic;
using System;
using System.Collections.Concurrent;
using Npgsql;
using DraraVia.Models;

namespace DraraVia.Services;

/// <summary>
/// An empty ErrorMessage means the listing succeeded; on failure Databases is left empty.
/// </summary>
public class DatabaseListGetterResult
{
    public List<string> Databases = new List<string>();
    public string ErrorMessage = string.Empty;
}

public class PgDatabaseListGetter : IDatabaseListGetter
{
    public DatabaseListGetterResult GetDatabaseList(ConnectionDetails connectionDetails)
    {
        try
        {
            var connectionString = connectionDetails.ToConnectionString();
            using var connection = new NpgsqlConnection(connectionString);
            // The client certificate is attached only when a certificate file path is configured.
            if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
            {
                connection.ProvideClientCertificatesCallback += certs =>
                {
                    certs.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(connectionDetails.CertFile));
                };
            }
            connection.Open();
            
            var result = new DatabaseListGetterResult();
            using var cmd = connection.CreateCommand();
            // Template databases and databases that refuse connections are excluded, so every
            // listed name can be connected to.
            cmd.CommandText = "SELECT datname FROM pg_catalog.pg_database WHERE datistemplate = false AND datallowconn = true ORDER BY datname ASC";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                result.Databases.Add((string)reader["datname"]);
            }
            
            return result;
        }
        catch (Exception ex)
        {
            // The full exception goes to stderr, but callers get only its message.
            Console.Error.WriteLine($"[ERROR] {ex}");
            return new DatabaseListGetterResult { ErrorMessage = ex.Message };
        }
    }

    public Dictionary<string, long> GetDatabaseObjectCounts(ConnectionDetails connectionDetails)
    {
        var counts = new ConcurrentDictionary<string, long>();
        List<string> databases;
        try
        {
            // GetDatabaseList catches its own exceptions, so a failed listing usually arrives as
            // an empty list and takes the early return below.
            databases = GetDatabaseList(connectionDetails).Databases;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("[WARN] object-count: database list failed: " + ex.Message);
            return new Dictionary<string, long>();
        }

        if (databases.Count == 0)
        {
            return new Dictionary<string, long>();
        }

        // Parallelism is capped at eight connections and never exceeds the number of databases.
        var parallelOptions = new System.Threading.Tasks.ParallelOptions
        {
            MaxDegreeOfParallelism = Math.Min(8, databases.Count)
        };

        try
        {
            System.Threading.Tasks.Parallel.ForEach(databases, parallelOptions, dbName =>
            {
                try
                {
                    // Builds the same connection settings but targets the named database.
                    var connectionString = connectionDetails.ToConnectionString(dbName);
                    using var connection = new NpgsqlConnection(connectionString);
                    if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
                    {
                        connection.ProvideClientCertificatesCallback += certs =>
                        {
                            certs.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(connectionDetails.CertFile));
                        };
                    }
                    connection.Open();
                    using var cmd = connection.CreateCommand();
                    // Adds relations of the listed kinds (tables, views, materialized views,
                    // sequences, partitioned and foreign tables) to functions, excluding the pg_
                    // and information_schema schemas.
                    cmd.CommandText = @"
                            SELECT (SELECT count(*) FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
                                      WHERE c.relkind IN ('r','v','m','S','p','f') AND n.nspname not like 'pg_%' AND n.nspname <> 'information_schema')
                                 + (SELECT count(*) FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
                                      WHERE n.nspname not like 'pg_%' AND n.nspname <> 'information_schema')";
                    var scalar = cmd.ExecuteScalar();
                    // Only a non-null scalar is stored, so a database with no result gets no
                    // entry.
                    if (scalar != null && scalar != DBNull.Value)
                    {
                        counts[dbName] = Convert.ToInt64(scalar);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[WARN] object-count failed for '" + dbName + "': " + ex.Message);
                }
            });
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("[WARN] parallel object-count failed: " + ex.Message);
        }

        // The concurrent dictionary is copied into a plain Dictionary for the caller.
        return new Dictionary<string, long>(counts);
    }
}
