/*
 * Connects to a live database, reads a catalog of every object type the filter offers, and hands
 * the catalog to a folder writer that creates script files under the given directory. The progress
 * and cancel callbacks default to no-ops and are passed to both the catalog build and the folder
 * creation. A single connection is opened, stays open for the whole call and is disposed when the
 * method returns.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Data.Common;
using Catalogs;
using CatalogBuilders;
using Comparison.Comparers;
using Snapshotting;
using Npgsql;
using DraraVia.Models;
using ScriptPlanning;

namespace DraraVia.Services
{
    public class PgScriptsFolderCreator : IScriptsFolderCreator
    {
        public ScriptsFolderCreator.ScriptsFolderCreateResult CreateScriptsFolder(
            ConnectionDetails connectionDetails,
            string directoryPath,
            Action<string>? progressReporter = null,
            Func<bool>? shouldCancel = null)
        {
            progressReporter ??= s => { };
            shouldCancel ??= () => false;

            // Passes null for the database argument, the same value PgSnapshotter passes when no
            // database name is given.
            var connectionString = connectionDetails.ToConnectionString(null);

            using var sourceConnection = new NpgsqlConnection(connectionString);

            progressReporter($"Connecting to {connectionDetails.Name}");

            if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
            {
                // The callback is set before Open, which is when Npgsql asks for client
                // certificates. The certificate file is loaded each time the callback runs.
                sourceConnection.ProvideClientCertificatesCallback = certs =>
                {
                    certs.Add(new X509Certificate2(connectionDetails.CertFile!));
                };
            }

            sourceConnection.Open();

            // Every flag is set to true regardless of any caller setting. The folder therefore
            // covers all object types, unlike PgSnapshotter, which uses the caller's options.
            var filter = new ObjectTypeFilterOptions
            {
                CompareRoles                    = true,
                CompareDatabases                = true,
                CompareTablespaces              = true,
                CompareTables                   = true,
                CompareViews                    = true,
                CompareMaterializedViews        = true,
                CompareTriggers                 = true,
                CompareFunctions                = true,
                CompareProcedures               = true,
                CompareIndexes                  = true,
                CompareSchemas                  = true,
                CompareCompositeTypes           = true,
                CompareEnums                    = true,
                CompareDomains                  = true,
                CompareExtensions               = true,
                CompareAccessMethods            = true,
                CompareCasts                    = true,
                CompareConversions              = true,
                CompareEventTriggers            = true,
                CompareForeignDataWrappers      = true,
                CompareOperatorFamilies         = true,
                CompareForeignServers           = true,
                CompareTextSearchParsers        = true,
                CompareTextSearchTemplates      = true,
                CompareTextSearchDictionaries   = true,
                CompareTextSearchConfigurations = true,
                CompareUserMappings             = true,
                ComparePublications             = true,
                CompareSubscriptions            = true,
                CompareStatistics               = true,
                ComparePolicies                 = true,
                CompareSequences                = true,
                CompareOperators                = true,
                CompareForeignTables            = true,
                CompareAggregates               = true,
                CompareRanges                   = true
            };

            // Default snapshot options and an empty schema name; PgSnapshotter passes "" in this
            // position when no schema is given.
            var queries     = new Queries(new SnapshotOptions(), "");
            var catalogBuilder = new CatalogBuilder(queries, filter);
            // The server version is taken from the open connection, and the same callbacks carry
            // on into the folder creation below.
            var sourceCatalog  = catalogBuilder.Build(sourceConnection, sourceConnection.PostgreSqlVersion, progressReporter, shouldCancel);

            var scriptsFolderCreator = new ScriptsFolderCreator();
            var options = new ScriptsFolderOptions();
            var directory = new DirectoryInfo(directoryPath);

            return scriptsFolderCreator.Create(sourceCatalog, options, directory, progressReporter, shouldCancel);
        }
    }
}
