/*
 * Exports a whole catalog as a folder tree of create scripts, one folder per database, with one
 * creator per object kind. Create clears and recreates the root folder, then runs each creator in
 * list order into it, checking for cancellation between kinds. Databases go in the root, and
 * schema-scoped kinds go under schemas/<schema>/<kind>. Roles, casts, user mappings, tablespaces,
 * publications, subscriptions, event triggers, extensions, foreign data wrappers, foreign servers
 * and schemas each get a fixed top-level folder. SanitizeFileName keeps database, schema and
 * object names usable as path parts, and the object creators reuse it for file names.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using Scripting.Formatting;
using Scripting.Statements;
using Scripting.Statements.Create.Table;
using System;
using System.Collections.Generic;
using System.IO;

namespace ScriptPlanning
{
    public class ScriptsFolderCreator
    {
        public ScriptsFolderCreator()
        {
            // List order is the order in which kinds are written and progress is reported.
            // Functions and procedures share the IFunction type but come from separate getters and
            // go to separate folders.
            ObjectFileCreators = new List<IObjectScriptsFolderCreator>()
            {
                new ObjectScriptsFolderCreator<IDatabase>(DatabasesGetter.GetDatabases, o => string.Empty,
                    "Saving databases"),
                new ObjectScriptsFolderCreator<IRole>(RolesGetter.GetRoles, o => "roles", "Saving roles"),
                new ObjectScriptsFolderCreator<ITable>(TablesGetter.GetTables, o => GetObjectSubDirectory(o, "tables"),
                    "Saving tables"),
                new ObjectScriptsFolderCreator<IFunction>(FunctionsGetter.GetFunctions,
                    o => GetObjectSubDirectory(o, "functions"), "Saving functions"),
                new ObjectScriptsFolderCreator<IFunction>(ProceduresGetter.GetProcedures,
                    o => GetObjectSubDirectory(o, "procedures"), "Saving procedures"),
                new ObjectScriptsFolderCreator<IView>(ViewsGetter.GetViews, o => GetObjectSubDirectory(o, "views"),
                    "Saving views"),
                new ObjectScriptsFolderCreator<IIndex>(IndexesGetter.GetIndexes, o => GetObjectSubDirectory(o, "indexes"),
                    "Saving indexes"),
                new ObjectScriptsFolderCreator<ICompositeType>(CompositeTypesGetter.GetTypes,
                    o => GetObjectSubDirectory(o, "types"), "Saving types"),
                new ObjectScriptsFolderCreator<IDomain>(DomainsGetter.GetDomains,
                    o => GetObjectSubDirectory(o, "domains"), "Saving domains"),
                new ObjectScriptsFolderCreator<IEnum>(EnumsGetter.GetEnums, o => GetObjectSubDirectory(o, "enums"),
                    "Saving enums"),
                new ObjectScriptsFolderCreator<IMaterializedView>(MViewsGetter.GetMViews,
                    o => GetObjectSubDirectory(o, "mviews"), "Saving materialized views"),
                new ObjectScriptsFolderCreator<ITrigger>(TriggersGetter.GetTriggers,
                    o => GetObjectSubDirectory(o, "triggers"), "Saving triggers"),
                new ObjectScriptsFolderCreator<IAccessMethod>(AccessMethodsGetter.GetAccessMethods,
                    o => GetObjectSubDirectory(o, "access_methods"), "Saving access methods"),
                new ObjectScriptsFolderCreator<IAggregate>(AggregatesGetter.GetAggregates,
                    o => GetObjectSubDirectory(o, "aggregates"), "Saving aggregates"),
                new ObjectScriptsFolderCreator<ICollation>(CollationsGetter.GetCollations,
                    o => GetObjectSubDirectory(o, "collations"), "Saving collations"),
                new ObjectScriptsFolderCreator<IConversion>(ConversionsGetter.GetConversions,
                    o => GetObjectSubDirectory(o, "conversions"), "Saving conversions"),
                new ObjectScriptsFolderCreator<IForeignTable>(ForeignTablesGetter.GetForeignTables,
                    o => GetObjectSubDirectory(o, "foreign_tables"), "Saving foreign tables"),
                new ObjectScriptsFolderCreator<IOperator>(OperatorsGetter.GetOperators,
                    o => GetObjectSubDirectory(o, "operators"), "Saving operators"),
                new ObjectScriptsFolderCreator<IOperatorFamily>(OperatorFamiliesGetter.GetOperatorFamilies,
                    o => GetObjectSubDirectory(o, "operator_families"), "Saving operator families"),
                new ObjectScriptsFolderCreator<IPolicy>(PoliciesGetter.GetPolicies,
                    o => GetObjectSubDirectory(o, "policies"), "Saving policies"),
                new ObjectScriptsFolderCreator<ISequence>(SequencesGetter.GetSequences,
                    o => GetObjectSubDirectory(o, "sequences"), "Saving sequences"),
                new ObjectScriptsFolderCreator<IStatistics>(StatisticsGetter.GetStatistics,
                    o => GetObjectSubDirectory(o, "statistics"), "Saving statistics"),
                new ObjectScriptsFolderCreator<ITextSearchConfiguration>(TextSearchConfigurationsGetter.GetTextSearchConfigurations,
                    o => GetObjectSubDirectory(o, "text_search_configurations"), "Saving text search configurations"),
                new ObjectScriptsFolderCreator<ITextSearchDictionary>(TextSearchDictionariesGetter.GetTextSearchDictionaries,
                    o => GetObjectSubDirectory(o, "text_search_dictionaries"), "Saving text search dictionaries"),
                new ObjectScriptsFolderCreator<ITextSearchParser>(TextSearchParsersGetter.GetTextSearchParsers,
                    o => GetObjectSubDirectory(o, "text_search_parsers"), "Saving text search parsers"),
                new ObjectScriptsFolderCreator<ITextSearchTemplate>(TextSearchTemplatesGetter.GetTextSearchTemplates,
                    o => GetObjectSubDirectory(o, "text_search_templates"), "Saving text search templates"),
                new ObjectScriptsFolderCreator<ICast>(CastsGetter.GetCasts, o => "casts", "Saving casts"),
                new ObjectScriptsFolderCreator<IUserMapping>(UserMappingsGetter.GetUserMappings,
                    o => "user_mappings", "Saving user mappings"),
                new ObjectScriptsFolderCreator<ITableSpace>(TablespacesGetter.GetTablespaces,
                    o => "tablespaces", "Saving tablespaces"),
                new ObjectScriptsFolderCreator<IPublication>(PublicationsGetter.GetPublications,
                    o => "publications", "Saving publications"),
                new ObjectScriptsFolderCreator<ISubscription>(SubscriptionsGetter.GetSubscriptions,
                    o => "subscriptions", "Saving subscriptions"),
                new ObjectScriptsFolderCreator<IEventTrigger>(EventTriggersGetter.GetEventTriggers,
                    o => "event_triggers", "Saving event triggers"),
                new ObjectScriptsFolderCreator<IExtension>(ExtensionsGetter.GetExtensions,
                    o => "extensions", "Saving extensions"),
                new ObjectScriptsFolderCreator<IForeignDataWrapper>(ForeignDataWrappersGetter.GetForeignDataWrappers,
                    o => "foreign_data_wrappers", "Saving foreign data wrappers"),
                new ObjectScriptsFolderCreator<IForeignServer>(ForeignServersGetter.GetForeignServers,
                    o => "foreign_servers", "Saving foreign servers"),
                new ObjectScriptsFolderCreator<ISchema>(SchemasGetter.GetSchemas,
                    o => "schemas", "Saving schemas")
            };
        }

        private List<IObjectScriptsFolderCreator> ObjectFileCreators { get; set; }

        /// <summary>
        /// Returns Success true only if every creator ran; the returned Directory always points at
        /// the database root path.
        /// </summary>
        public ScriptsFolderCreateResult Create(
            PgCatalog pgCatalog,
            ScriptsFolderOptions scriptsFolderOptions,
            DirectoryInfo outputDirectory,
            Action<string> progressReporter = null,
            Func<bool> shouldCancel = null)
        {
            // Null arguments default to a silent reporter and to a check that never cancels.
            progressReporter ??= s => { };
            shouldCancel ??= () => false;

            // The root folder name comes from the database name, so each database gets its own
            // folder under the output directory.
            string sanitizedDatabaseName = ScriptsFolderCreator.SanitizeFileName(pgCatalog.CurrentDatabaseName);
            string rootDirectoryFullName = Path.Combine(outputDirectory.FullName, sanitizedDatabaseName);

            // Any existing folder for this database is deleted with all its contents, so each run
            // starts from an empty tree.
            if (Directory.Exists(rootDirectoryFullName))
            {
                Directory.Delete(rootDirectoryFullName, true);
            }

            DirectoryInfo rootDirectory = outputDirectory.CreateSubdirectory(sanitizedDatabaseName);

            foreach (IObjectScriptsFolderCreator objectFileCreator in ObjectFileCreators)
            {
                // Cancellation is checked only between object kinds, so a kind already being
                // written finishes first. On cancel the whole root folder is removed, and the
                // result still names that now-deleted path with Success false.
                if (shouldCancel())
                {
                    Directory.Delete(rootDirectoryFullName, true);
                    return new ScriptsFolderCreateResult
                    {
                        Success = false,
                        Directory = new DirectoryInfo(rootDirectoryFullName)
                    };
                }

                objectFileCreator.Create(pgCatalog, scriptsFolderOptions, rootDirectory, progressReporter);
            }

            return new ScriptsFolderCreateResult
            {
                Success = true,
                Directory = new DirectoryInfo(rootDirectoryFullName)
            };
        }

        /// <summary>
        /// For schema "public" and subfolder "tables" this gives schemas/public/tables, joined with
        /// the platform's separator. A blank schema name becomes "_".
        /// </summary>
        public static string GetObjectSubDirectory(INameable nameable, string subFolder)
        {
            return Path.Combine("schemas", ScriptsFolderCreator.SanitizeFileName(nameable.SchemaName), subFolder);
        }

        /// <summary>
        /// Blank input returns "_". Otherwise each character the platform rejects in file names
        /// becomes "_", then trailing dots and spaces are trimmed. For example, "sales/q1." becomes
        /// "sales_q1", and "..." trims to nothing and returns "_".
        /// </summary>
        public static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return "_";
            }

            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            foreach (char invalidChar in invalidFileNameChars)
            {
                name = name.Replace(invalidChar, '_');
            }

            name = name.TrimEnd('.', ' ');

            return name.Length == 0
                ? "_"
                : name;
        }

        /// <summary>
        /// Value type returned by Create, reporting whether the export completed and where the
        /// database folder is.
        /// </summary>
        public struct ScriptsFolderCreateResult
        {
            public bool Success { get; set; }
            public DirectoryInfo Directory { get; set; }
        }
    }
}
