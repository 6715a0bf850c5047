/*
 * Presents a parsed SqlSchema through ISchemaSource, so the comparison can treat a SQL file like a
 * live database. Each typed getter hands one of the schema's lists to Wrap, which applies the
 * optional schema filter and wraps every item in a DatabaseObjectCreator keyed by a name and
 * schema. Object kinds the parser does not hold come back as empty lists. GetSchemas builds schema
 * objects from CREATE SCHEMA entries plus the schema names referenced by other objects, and it
 * adds public if that is missing.
 */
using Comparison.Comparers;
using DatabaseObjects;
using PostgreSQLParser;

namespace GalteVel.Services;

/// <summary>
/// Adapters that make a parsed SQL schema look like a live PostgreSQL
/// database to the comparison framework.
/// </summary>
public class SqlSchemaSource : ISchemaSource
{
    /// <summary>
    /// Every getter reads from this object and none of them modifies it, so repeated calls build
    /// new lists over the same parsed items.
    /// </summary>
    private readonly SqlSchema _schema;

    public SqlSchemaSource(SqlSchema schema, string databaseName)
    {
        _schema = schema;
        DatabaseName = databaseName;
    }

    /// <summary>
    /// Reported exactly as the caller passed it; nothing in the SQL text sets it.
    /// </summary>
    public string DatabaseName { get; }

    public List<DatabaseObjectCreator<ITable>> GetTables(List<string>? schemaNames = null)
        => Wrap(_schema.Tables, t => t.Name, t => t.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IView>> GetViews(List<string>? schemaNames = null)
        => Wrap(_schema.Views, v => v.Name, v => v.SchemaName, schemaNames);

    /// <summary>
    /// The key is the base name, a space, and the comma-joined types of IN, INOUT and VARIADIC
    /// arguments only, so OUT arguments do not affect it. For example, base name f with one IN int
    /// and one OUT text argument gives "f int", and a function with no inputs gives "f " with a
    /// trailing space.
    /// </summary>
    public List<DatabaseObjectCreator<IFunction>> GetFunctions(List<string>? schemaNames = null)
        => Wrap(_schema.Functions, f => f.BaseName + " " + string.Join(',', f.Arguments
               .Where(a => a.ArgumentMode is ArgMode.IN or ArgMode.INOUT or ArgMode.VARIADIC).Select(a => a.ArgumentType)), f => f.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IIndex>> GetIndexes(List<string>? schemaNames = null)
        => Wrap(_schema.Indexes, i => i.Name, i => i.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IEnum>> GetEnums(List<string>? schemaNames = null)
        => Wrap(_schema.Enums, e => e.Name, e => e.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<ISequence>> GetSequences(List<string>? schemaNames = null)
        => Wrap(_schema.Sequences, s => s.Name, s => s.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IMaterializedView>> GetMaterializedViews(List<string>? schemaNames = null)
        => Wrap(_schema.MaterializedViews, m => m.Name, m => m.SchemaName, schemaNames);

    /// <summary>
    /// The key joins the trigger name and the relation name, because PostgreSQL trigger names are
    /// unique only per table. Trigger audit on orders becomes "audit.orders".
    /// </summary>
    public List<DatabaseObjectCreator<ITrigger>> GetTriggers(List<string>? schemaNames = null)
        => Wrap(_schema.Triggers, t => t.Name + "." + t.RelationName, t => t.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IDomain>> GetDomains(List<string>? schemaNames = null)
        => Wrap(_schema.Domains, d => d.Name, d => d.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<ICompositeType>> GetCompositeTypes(List<string>? schemaNames = null)
        => Wrap(_schema.CompositeTypes, c => c.Name, c => c.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IAggregate>> GetAggregates(List<string>? schemaNames = null)
        => Wrap(_schema.Aggregates, a => a.Name, a => a.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<ICollation>> GetCollations(List<string>? schemaNames = null)
        => Wrap(_schema.Collations, c => c.Name, c => c.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IConversion>> GetConversions(List<string>? schemaNames = null)
        => Wrap(_schema.Conversions, c => c.Name, c => c.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IExtension>> GetExtensions(List<string>? schemaNames = null)
        => Wrap(_schema.Extensions, e => e.Name, e => e.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IForeignTable>> GetForeignTables(List<string>? schemaNames = null)
        => Wrap(_schema.ForeignTables, f => f.Name, f => f.SchemaName, schemaNames);

    public List<DatabaseObjectCreator<IEventTrigger>> GetEventTriggers(List<string>? schemaNames = null)
        => Wrap(_schema.EventTriggers, e => e.Name, e => e.SchemaName, schemaNames);

    /// <summary>
    /// The key puts the table first, as in "orders.p1". If Table is null, the null-conditional
    /// yields null, string concatenation treats it as empty, and the key becomes ".p1".
    /// </summary>
    public List<DatabaseObjectCreator<IPolicy>> GetPolicies(List<string>? schemaNames = null)
        => Wrap(_schema.Policies, p => p.Table?.Name + "." + p.Name, p => p.SchemaName, schemaNames);

    /// <summary>
    /// These kinds return a new empty list whatever schemaNames holds, so the comparison sees none
    /// of them on this side.
    /// </summary>
    public List<DatabaseObjectCreator<IRange>> GetRanges(List<string>? schemaNames = null)
        => new();

    public List<DatabaseObjectCreator<IStatistics>> GetStatistics(List<string>? schemaNames = null)
        => new();

    public List<DatabaseObjectCreator<IOperator>> GetOperators(List<string>? schemaNames = null)
        => new();

    public List<DatabaseObjectCreator<IOperatorFamily>> GetOperatorFamilies(List<string>? schemaNames = null)
        => new();

    public List<DatabaseObjectCreator<ITextSearchConfiguration>> GetTextSearchConfigurations(List<string>? schemaNames = null)
        => new();

    public List<DatabaseObjectCreator<ITextSearchDictionary>> GetTextSearchDictionaries(List<string>? schemaNames = null)
        => new();

    public List<DatabaseObjectCreator<ITextSearchParser>> GetTextSearchParsers(List<string>? schemaNames = null)
        => new();

    public List<DatabaseObjectCreator<ITextSearchTemplate>> GetTextSearchTemplates(List<string>? schemaNames = null)
        => new();

    /// <summary>
    /// Cluster-level kinds take no schema filter and also return empty lists.
    /// </summary>
    public List<DatabaseObjectCreator<IDatabase>> GetDatabases() => new();
    public List<DatabaseObjectCreator<IRole>> GetRoles() => new();
    public List<DatabaseObjectCreator<ITableSpace>> GetTablespaces() => new();
    public List<DatabaseObjectCreator<IPublication>> GetPublications() => new();
    public List<DatabaseObjectCreator<ISubscription>> GetSubscriptions() => new();
    public List<DatabaseObjectCreator<IUserMapping>> GetUserMappings() => new();
    public List<DatabaseObjectCreator<IForeignDataWrapper>> GetForeignDataWrappers() => new();
    public List<DatabaseObjectCreator<IForeignServer>> GetForeignServers() => new();
    public List<DatabaseObjectCreator<ICast>> GetCasts() => new();
    public List<DatabaseObjectCreator<IAccessMethod>> GetAccessMethods() => new();

    /// <summary>
    /// Schema names are matched case-insensitively, so CREATE SCHEMA Sales and CREATE SCHEMA sales
    /// collapse to one entry. That entry keeps the first spelling and the first statement's Owner.
    /// </summary>
    public List<DatabaseObjectCreator<ISchema>> GetSchemas()
    {
        // Derive schema objects from the union of schema names in the file.
        // Any schema qualifier that appears in CREATE statements must exist in
        // the target, otherwise PostgreSQL bails with "no schema has been
        // selected to create in". We synthesize one ISchema per unique name.
        var byName = _schema.Schemas
            .GroupBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().Owner, StringComparer.OrdinalIgnoreCase);

        // Fall back to anything referenced by an object's SchemaName that
        // wasn't captured by a CREATE SCHEMA statement, so
        // comparison/creation is still complete.
        void Observe(string? name) { if (!string.IsNullOrEmpty(name) && !byName.ContainsKey(name!)) byName[name!] = string.Empty; }
        // Observe skips null or empty names and any name already present, so an owner from CREATE
        // SCHEMA is never overwritten. Only these eleven kinds are scanned, and newly observed
        // names get an empty owner.
        foreach (var t in _schema.Tables) Observe(t.SchemaName);
        foreach (var v in _schema.Views) Observe(v.SchemaName);
        foreach (var f in _schema.Functions) Observe(f.SchemaName);
        foreach (var s in _schema.Sequences) Observe(s.SchemaName);
        foreach (var e in _schema.Enums) Observe(e.SchemaName);
        foreach (var i in _schema.Indexes) Observe(i.SchemaName);
        foreach (var m in _schema.MaterializedViews) Observe(m.SchemaName);
        foreach (var t in _schema.Triggers) Observe(t.SchemaName);
        foreach (var d in _schema.Domains) Observe(d.SchemaName);
        foreach (var c in _schema.CompositeTypes) Observe(c.SchemaName);
        foreach (var a in _schema.Aggregates) Observe(a.SchemaName);

        // public is always implied
        if (!byName.ContainsKey("public"))
            byName["public"] = "pg_database_owner";

        // Each creator builds its SqlFileSchema only when its factory runs. An empty owner becomes
        // pg_database_owner. The comment is found by exact name in the CREATE SCHEMA list; when
        // there is none, public gets "standard public schema" and any other schema gets "". For
        // example, app referenced only by a table yields owner pg_database_owner and comment "".
        return byName
            .Select(kvp => new DatabaseObjectCreator<ISchema>(
                () => new SqlFileSchema
                {
                    Name = kvp.Key,
                    Owner = string.IsNullOrEmpty(kvp.Value) ? "pg_database_owner" : kvp.Value,
                    Comment = _schema.Schemas.FirstOrDefault(s => s.Name == kvp.Key)?.Comment
                              ?? (kvp.Key == "public" ? "standard public schema" : "")
                })
            {
                // Schemas are not qualified by another schema, so the creator's SchemaName is
                // empty.
                Name = kvp.Key,
                SchemaName = string.Empty
            })
            .ToList();
    }

    /// <summary>
    /// Configuration settings are not read from the file, so this is always empty.
    /// </summary>
    public List<DatabaseObjectCreator<IConfigurationParameters>> GetSettings() => new();

    /// <summary>
    /// A null or empty schemaNames list means no filtering. Each creator's factory returns the same
    /// parsed item instance it wraps, and getName and getSchema run once per item, when the
    /// creator's labels are set.
    /// </summary>
    private static List<DatabaseObjectCreator<T>> Wrap<T>(
        List<T> items,
        Func<T, string> getName,
        Func<T, string> getSchema,
        List<string>? schemaNames)
        where T : INameable
    {
        // The filter uses List.Contains, so the comparison is ordinal and case-sensitive. With
        // schemaNames ["sales"], a table in public is dropped, and one in "Sales" is dropped too.
        return (schemaNames == null || schemaNames.Count == 0
                ? items
                : items.Where(i => schemaNames.Contains(getSchema(i))).ToList())
            .Select(item => new DatabaseObjectCreator<T>(() => item)
            {
                Name = getName(item),
                SchemaName = getSchema(item)
            })
            .ToList();
    }

    /// <summary>
    /// Minimal concrete ISchema used for schemas derived from the SQL file
    /// rather than from a live catalog.
    /// </summary>
    private class SqlFileSchema : ISchema
    {
        /// <summary>
        /// GetSchemas never sets Oid, so it stays 0. Privileges starts as an empty list, so schemas
        /// from the file carry no grants.
        /// </summary>
        public uint Oid { get; set; }
        public string Name { get; set; } = "";
        public string SchemaName { get; set; } = "";
        public string Owner { get; set; } = "";
        public string Comment { get; set; } = "";
        public List<ObjectAcl> Privileges { get; set; } = new();
    }
}
