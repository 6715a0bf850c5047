/*
 * Describes a source of catalog objects tied to one named database, with one getter per object
 * kind. Each getter returns a list of DatabaseObjectCreator<T> for its kind rather than the
 * objects themselves. Getters for schema-scoped kinds, from tables through text search templates,
 * take an optional list of schema names, while the getters for databases, roles, tablespaces and
 * the other kinds after them take no filter.
 */
using System;
using System.Collections.Generic;
using DatabaseObjects;

namespace Comparison.Comparers;

public interface ISchemaSource
{
    /// <summary>
    /// Name of the database this source is tied to, which identifies where the lists returned by
    /// the getters belong.
    /// </summary>
    string DatabaseName { get; }

    /// <summary>
    /// schemaNames defaults to null, so callers may omit it; how null or an empty list is treated
    /// is left to each implementation, and the same parameter repeats on every schema-scoped getter
    /// down to GetTextSearchTemplates.
    /// </summary>
    public List<DatabaseObjectCreator<ITable>> GetTables(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IView>> GetViews(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IFunction>> GetFunctions(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IIndex>> GetIndexes(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IEnum>> GetEnums(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<ISequence>> GetSequences(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IMaterializedView>> GetMaterializedViews(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<ITrigger>> GetTriggers(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IDomain>> GetDomains(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<ICompositeType>> GetCompositeTypes(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IAggregate>> GetAggregates(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<ICollation>> GetCollations(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IConversion>> GetConversions(List<string> schemaNames = null);
    
    /// <summary>
    /// Extensions take the same optional schema filter as the other schema-scoped kinds in this
    /// group.
    /// </summary>
    public List<DatabaseObjectCreator<IExtension>> GetExtensions(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IForeignTable>> GetForeignTables(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IEventTrigger>> GetEventTriggers(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IPolicy>> GetPolicies(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IRange>> GetRanges(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IStatistics>> GetStatistics(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IOperator>> GetOperators(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<IOperatorFamily>> GetOperatorFamilies(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<ITextSearchConfiguration>> GetTextSearchConfigurations(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<ITextSearchDictionary>> GetTextSearchDictionaries(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<ITextSearchParser>> GetTextSearchParsers(List<string> schemaNames = null);

    public List<DatabaseObjectCreator<ITextSearchTemplate>> GetTextSearchTemplates(List<string> schemaNames = null);

    /// <summary>
    /// From here on the getters take no schema filter, so these kinds cannot be narrowed by schema
    /// name through this interface.
    /// </summary>
    public List<DatabaseObjectCreator<IDatabase>> GetDatabases();

    public List<DatabaseObjectCreator<IRole>> GetRoles();

    public List<DatabaseObjectCreator<ITableSpace>> GetTablespaces();

    public List<DatabaseObjectCreator<IPublication>> GetPublications();

    public List<DatabaseObjectCreator<ISubscription>> GetSubscriptions();

    public List<DatabaseObjectCreator<IUserMapping>> GetUserMappings();

    public List<DatabaseObjectCreator<IForeignDataWrapper>> GetForeignDataWrappers();

    public List<DatabaseObjectCreator<IForeignServer>> GetForeignServers();

    public List<DatabaseObjectCreator<ICast>> GetCasts();
    
    public List<DatabaseObjectCreator<IAccessMethod>> GetAccessMethods();

    /// <summary>
    /// Schemas themselves are listed without a filter, so schema names passed to the other getters
    /// have no effect on this list.
    /// </summary>
    public List<DatabaseObjectCreator<ISchema>> GetSchemas();

    /// <summary>
    /// Settings come back as IConfigurationParameters creators; the method name differs from the
    /// type name, which matters when searching for where they are read.
    /// </summary>
    public List<DatabaseObjectCreator<IConfigurationParameters>> GetSettings();
}
