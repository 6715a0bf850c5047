/*
 * Exposes a loaded PostgreSQL catalog as a schema source for comparison. Every getter forwards the
 * one stored catalog to a static getter class and returns that class's list of lazy object
 * creators. Getters for schema-scoped objects pass the caller's schema list straight through.
 * Database-level and cluster-wide objects such as databases, roles, tablespaces, servers, casts
 * and settings take no filter, so they pass null or no filter argument at all. Because every call
 * reads the same catalog object, all the returned lists come from one source.
 */
using Comparison.Comparers;
using DatabaseObjects;

namespace ScriptPlanning
{
    public class PgCatalogSchemaSource : Comparison.Comparers.ISchemaSource
    {
        /// <summary>
        /// Set once in the constructor and read by every getter; it is never replaced.
        /// </summary>
        private readonly Catalogs.PgCatalog m_Catalog;

        /// <summary>
        /// Stores the catalog reference; no catalog data is read until a getter or DatabaseName
        /// runs.
        /// </summary>
        public PgCatalogSchemaSource(Catalogs.PgCatalog catalog) 
        { 
            m_Catalog = catalog;
        }

        /// <summary>
        /// Read from the catalog on each access rather than copied, so it reflects whatever the
        /// catalog currently holds.
        /// </summary>
        public string DatabaseName
        {
            get { return m_Catalog.CurrentDatabaseName; }
        }

        /// <summary>
        /// A null or empty schema list is handed to the getter unchanged. For composite types that
        /// means every schema; each other getter applies its own rule.
        /// </summary>
        public List<DatabaseObjectCreator<ITable>> GetTables(List<string> schemaNames = null)
        {
            return TablesGetter.GetTables(m_Catalog, schemaNames);
        }

        /// <summary>
        /// Views, functions, indexes and the other schema-scoped kinds below follow the same
        /// pattern: one static getter per object kind, the same catalog and the same schema list.
        /// </summary>
        public List<DatabaseObjectCreator<IView>> GetViews(List<string> schemaNames = null)
        {
            return ViewsGetter.GetViews(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IFunction>> GetFunctions(List<string> schemaNames = null)
        {
            return FunctionsGetter.GetFunctions(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IIndex>> GetIndexes(List<string> schemaNames = null)
        {
            return IndexesGetter.GetIndexes(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IEnum>> GetEnums(List<string> schemaNames = null)
        {
            return EnumsGetter.GetEnums(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<ISequence>> GetSequences(List<string> schemaNames = null)
        {
            return SequencesGetter.GetSequences(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IMaterializedView>> GetMaterializedViews(List<string> schemaNames = null)
        {
            return MViewsGetter.GetMViews(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<ITrigger>> GetTriggers(List<string> schemaNames = null)
        {
            return TriggersGetter.GetTriggers(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IDomain>> GetDomains(List<string> schemaNames = null)
        {
            return DomainsGetter.GetDomains(m_Catalog, schemaNames);
        }

        /// <summary>
        /// Uses the list overload of CompositeTypesGetter.GetTypes, which ignores an empty filter
        /// and matches schema names exactly.
        /// </summary>
        public List<DatabaseObjectCreator<ICompositeType>> GetCompositeTypes(List<string> schemaNames = null)
        {
            return CompositeTypesGetter.GetTypes(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IAggregate>> GetAggregates(List<string> schemaNames = null)
        {
            return AggregatesGetter.GetAggregates(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<ICollation>> GetCollations(List<string> schemaNames = null)
        {
            return CollationsGetter.GetCollations(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IConversion>> GetConversions(List<string> schemaNames = null)
        {
            return ConversionsGetter.GetConversions(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IExtension>> GetExtensions(List<string> schemaNames = null)
        {
            return ExtensionsGetter.GetExtensions(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IForeignTable>> GetForeignTables(List<string> schemaNames = null)
        {
            return ForeignTablesGetter.GetForeignTables(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IEventTrigger>> GetEventTriggers(List<string> schemaNames = null)
        {
            return EventTriggersGetter.GetEventTriggers(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IPolicy>> GetPolicies(List<string> schemaNames = null)
        {
            return PoliciesGetter.GetPolicies(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IRange>> GetRanges(List<string> schemaNames = null)
        {
            return RangeGetter.GetRanges(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IStatistics>> GetStatistics(List<string> schemaNames = null)
        {
            return StatisticsGetter.GetStatistics(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IOperator>> GetOperators(List<string> schemaNames = null)
        {
            return OperatorsGetter.GetOperators(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<IOperatorFamily>> GetOperatorFamilies(List<string> schemaNames = null)
        {
            return OperatorFamiliesGetter.GetOperatorFamilies(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<ITextSearchConfiguration>> GetTextSearchConfigurations(List<string> schemaNames = null)
        {
            return TextSearchConfigurationsGetter.GetTextSearchConfigurations(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<ITextSearchDictionary>> GetTextSearchDictionaries(List<string> schemaNames = null)
        {
            return TextSearchDictionariesGetter.GetTextSearchDictionaries(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<ITextSearchParser>> GetTextSearchParsers(List<string> schemaNames = null)
        {
            return TextSearchParsersGetter.GetTextSearchParsers(m_Catalog, schemaNames);
        }

        public List<DatabaseObjectCreator<ITextSearchTemplate>> GetTextSearchTemplates(List<string> schemaNames = null)
        {
            return TextSearchTemplatesGetter.GetTextSearchTemplates(m_Catalog, schemaNames);
        }


        /// <summary>
        /// From here on the getters take no schema list. Databases, tablespaces, publications,
        /// subscriptions, user mappings, wrappers and servers are fetched with a null filter.
        /// </summary>
        public List<DatabaseObjectCreator<IDatabase>> GetDatabases()
        {
            return DatabasesGetter.GetDatabases(m_Catalog, null);
        }

        public List<DatabaseObjectCreator<IRole>> GetRoles()
        {
            // The cast fixes the argument type to List<string>, so the call binds to the list
            // overload even if the getter has other overloads taking a reference type.
            return RolesGetter.GetRoles(m_Catalog, (List<string>)null);
        }

        public List<DatabaseObjectCreator<ITableSpace>> GetTablespaces()
        {
            return TablespacesGetter.GetTablespaces(m_Catalog, null);
        }

        public List<DatabaseObjectCreator<IPublication>> GetPublications()
        {
            return PublicationsGetter.GetPublications(m_Catalog, null);
        }

        public List<DatabaseObjectCreator<ISubscription>> GetSubscriptions()
        {
            return SubscriptionsGetter.GetSubscriptions(m_Catalog, null);
        }

        public List<DatabaseObjectCreator<IUserMapping>> GetUserMappings()
        {
            return UserMappingsGetter.GetUserMappings(m_Catalog, null);
        }

        public List<DatabaseObjectCreator<IForeignDataWrapper>> GetForeignDataWrappers()
        {
            return ForeignDataWrappersGetter.GetForeignDataWrappers(m_Catalog, null);
        }

        public List<DatabaseObjectCreator<IForeignServer>> GetForeignServers()
        {
            return ForeignServersGetter.GetForeignServers(m_Catalog, null);
        }

        /// <summary>
        /// Casts are read from the whole catalog, because CastsGetter takes no filter argument.
        /// </summary>
        public List<DatabaseObjectCreator<ICast>> GetCasts()
        {
            return CastsGetter.GetCasts(m_Catalog);
        }

        public List<DatabaseObjectCreator<IAccessMethod>> GetAccessMethods()
        {
            // Uses the same null-list cast as for roles.
            return AccessMethodsGetter.GetAccessMethods(m_Catalog, (List<string>)null);
        }

        public List<DatabaseObjectCreator<ISchema>> GetSchemas()
        {
            // Schemas themselves are requested with a null list, using the same cast as for roles.
            return SchemasGetter.GetSchemas(m_Catalog, (List<string>)null);
        }

        /// <summary>
        /// Settings are read from the catalog with no filter argument.
        /// </summary>
        public List<DatabaseObjectCreator<IConfigurationParameters>> GetSettings()
        {
            return SettingsGetter.GetSettings(m_Catalog);
        }
    }
}
