/*
 * Lists the user schemas of one database and, on the same connection, counts the objects in each.
 * The schema query runs first, and any failure in connecting or reading schemas returns an empty
 * result with the error message. The count query runs inside its own try, so if it fails the
 * schemas already read are still returned along with whatever counts were gathered.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using DraraVia.Models;
using Npgsql;

namespace DraraVia.Services
{
    /// <summary>
    /// ObjectCounts is keyed by schema name and may be missing entries when the count query fails.
    /// </summary>
    public class SchemaListGetterResult
    {
        public List<string> Schemas = new List<string>();
        public Dictionary<string, long> ObjectCounts = new Dictionary<string, long>();
        public string ErrorMessage = string.Empty;
    }

    public class PgSchemaListGetter : ISchemaListGetter
    {
        public SchemaListGetterResult GetSchemaList(ConnectionDetails connectionDetails, string databaseName)
        {
            try
            {
                var schemaListGetterResult = new SchemaListGetterResult();
                
                using (NpgsqlConnection con = new NpgsqlConnection(connectionDetails.ToConnectionString(databaseName)))
                {
                    // The client certificate is loaded from CertFile each time the driver asks for
                    // one.
                    if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
                    {
                        con.ProvideClientCertificatesCallback = certs =>
                        {
                            certs.Add(new X509Certificate2(connectionDetails.CertFile));
                        };
                    }

                    con.Open();

                    using (NpgsqlCommand getSchemas = con.CreateCommand())
                    {
                        // Excludes information_schema and names matching 'pg_%'; since _ is a LIKE
                        // wildcard, a name such as "pgx" is excluded as well. Results come back
                        // sorted by name.
                        getSchemas.CommandText = "SELECT nspname FROM pg_catalog.pg_namespace WHERE nspname not like 'pg_%' AND nspname != 'information_schema' ORDER BY nspname ASC";

                        using var schemaReader = getSchemas.ExecuteReader();
                        while (schemaReader.Read())
                        {
                            var schemaName = (string)schemaReader["nspname"];

                            schemaListGetterResult.Schemas.Add(schemaName);
                        }
                    }

                    // Populate object counts per schema in a single pass.
                    // Best-effort: a failure here must not break the schema list.
                    try
                    {
                        using (NpgsqlCommand getCountsCommand = con.CreateCommand())
                        {
                            // Counts relations of kinds r, v, m, S, p and f (tables, views,
                            // materialized views, sequences, partitioned tables, foreign tables)
                            // plus every pg_proc row in the schema, so indexes and composite types
                            // are not counted. The same schema filter as the list query is
                            // applied.
                            getCountsCommand.CommandText = @"
                                SELECT n.nspname,
                                  (SELECT count(*) FROM pg_class c WHERE c.relnamespace = n.oid AND c.relkind IN ('r','v','m','S','p','f'))
                                  + (SELECT count(*) FROM pg_proc p WHERE p.pronamespace = n.oid) AS object_count
                                FROM pg_catalog.pg_namespace n
                                WHERE n.nspname not like 'pg_%' AND n.nspname != 'information_schema'";

                            using var countsReader = getCountsCommand.ExecuteReader();
                            while (countsReader.Read())
                            {
                                var schemaName = (string)countsReader["nspname"];
                                // Convert.ToInt64 accepts whatever numeric type the driver returns
                                // for the summed counts.
                                schemaListGetterResult.ObjectCounts[schemaName] = Convert.ToInt64(countsReader["object_count"]);
                            }
                        }
                    }
                    catch (Exception countsExc)
                    {
                        // Enrichment only — a missing count for one schema should not drop the schema itself.
                        Console.Error.WriteLine($"[WARN] schema object-count enrichment failed: {countsExc.Message}");
                    }

                    return schemaListGetterResult;
                }
            }
            catch (Exception exc)
            {
                // The returned result has empty Schemas and ObjectCounts and carries the exception
                // message.
                Console.Error.WriteLine($"[ERROR] {exc}");

                return new SchemaListGetterResult {
                    ErrorMessage = exc.Message
                };
            }
        }
    }
}
