/*
 * Adapts one parsed SQL script to the schema-source shape. Each schema-scoped getter hands one of
 * the parsed schema's lists to Wrap, along with two key selectors: one builds the object's
 * comparison name and one gives its schema name. Wrap filters by the requested schemas and wraps
 * every item in a creator whose factory returns that same parsed object. Kinds the script model
 * does not carry, and all cluster-wide kinds, yield a fresh empty list. GetSchemas merges the
 * declared schemas with every schema name that objects refer to, and always adds public. Nothing
 * is cached, so each call re-reads the parsed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Comparison.Comparers;
using DatabaseObjects;
using PostgreSQLParser;

namespace DraraVia.Services
{
    /// <summary>
    /// Wraps a parsed <see cref="SqlSchema"/> as an <see cref="ISchemaSource"/> so it can be
    /// fed into the Comparison pipeline. Only the entity lists that <see cref="SqlSchema"/>
    /// populates are returned, the rest are empty.
    /// </summary>
    public class SqlSchemaSource : ISchemaSource
    {
        /// <summary>
        /// Every getter reads from this object on each call, so later changes to its lists show up
        /// in later results.
        /// </summary>
        private readonly SqlSchema m_Schema;

        /// <summary>
        /// Neither argument is checked here, so a null schema only fails when a getter first reads
        /// from it.
        /// </summary>
        public SqlSchemaSource(SqlSchema schema, string databaseName)
        {
            m_Schema = schema;
            DatabaseName = databaseName;
        }

        public string DatabaseName { get; }

        /// <summary>
        /// Tables are keyed by their bare name, and the schema goes into the creator's separate
        /// SchemaName.
        /// </summary>
        public List<DatabaseObjectCreator<ITable>> GetTables(List<string> schemaNames = null) =>
            Wrap(m_Schema.Tables, t => t.Name, t => t.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IView>> GetViews(List<string> schemaNames = null) =>
            Wrap(m_Schema.Views, v => v.Name, v => v.SchemaName, schemaNames);

        /// <summary>
        /// The key is the base name, a space, then the comma-joined types of IN, INOUT and VARIADIC
        /// arguments, and arguments in any other mode are dropped. With IN arguments of types int
        /// and text the key is "f int,text". With no such arguments it is "f " with a trailing
        /// space.
        /// </summary>
        public List<DatabaseObjectCreator<IFunction>> GetFunctions(List<string> schemaNames = null) =>
            Wrap(m_Schema.Functions, f => f.BaseName + " " + string.Join(',', f.Arguments
                .Where(a => a.ArgumentMode is ArgMode.IN or ArgMode.INOUT or ArgMode.VARIADIC).Select(a => a.ArgumentType)), f => f.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IIndex>> GetIndexes(List<string> schemaNames = null) =>
            Wrap(m_Schema.Indexes, i => i.Name, i => i.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IEnum>> GetEnums(List<string> schemaNames = null) =>
            Wrap(m_Schema.Enums, e => e.Name, e => e.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<ISequence>> GetSequences(List<string> schemaNames = null) =>
            Wrap(m_Schema.Sequences, s => s.Name, s => s.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IMaterializedView>> GetMaterializedViews(List<string> schemaNames = null) =>
            Wrap(m_Schema.MaterializedViews, m => m.Name, m => m.SchemaName, schemaNames);

        /// <summary>
        /// The relation name is appended so that same-named triggers on different tables stay
        /// distinct, for example "trg.orders".
        /// </summary>
        public List<DatabaseObjectCreator<ITrigger>> GetTriggers(List<string> schemaNames = null) =>
            Wrap(m_Schema.Triggers, t => t.Name + "." + t.RelationName, t => t.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IDomain>> GetDomains(List<string> schemaNames = null) =>
            Wrap(m_Schema.Domains, d => d.Name, d => d.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<ICompositeType>> GetCompositeTypes(List<string> schemaNames = null) =>
            Wrap(m_Schema.CompositeTypes, c => c.Name, c => c.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IAggregate>> GetAggregates(List<string> schemaNames = null) =>
            Wrap(m_Schema.Aggregates, a => a.Name, a => a.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<ICollation>> GetCollations(List<string> schemaNames = null) =>
            Wrap(m_Schema.Collations, c => c.Name, c => c.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IConversion>> GetConversions(List<string> schemaNames = null) =>
            Wrap(m_Schema.Conversions, c => c.Name, c => c.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IExtension>> GetExtensions(List<string> schemaNames = null) =>
            Wrap(m_Schema.Extensions, e => e.Name, e => e.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IForeignTable>> GetForeignTables(List<string> schemaNames = null) =>
            Wrap(m_Schema.ForeignTables, f => f.Name, f => f.SchemaName, schemaNames);

        public List<DatabaseObjectCreator<IEventTrigger>> GetEventTriggers(List<string> schemaNames = null) =>
            Wrap(m_Schema.EventTriggers, e => e.Name, e => e.SchemaName, schemaNames);

        /// <summary>
        /// A policy "p" on table "t" gives "t.p". When Table is null, the null-conditional yields
        /// null, concatenation treats it as empty, and the key becomes ".p".
        /// </summary>
        public List<DatabaseObjectCreator<IPolicy>> GetPolicies(List<string> schemaNames = null) =>
            Wrap(m_Schema.Policies, p => p.Table?.Name + "." + p.Name, p => p.SchemaName, schemaNames);

        /// <summary>
        /// The remaining schema-scoped kinds ignore the filter and return a new empty list on every
        /// call.
        /// </summary>
        public List<DatabaseObjectCreator<IRange>> GetRanges(List<string> schemaNames = null) =>
            new List<DatabaseObjectCreator<IRange>>();

        public List<DatabaseObjectCreator<IStatistics>> GetStatistics(List<string> schemaNames = null) =>
            new List<DatabaseObjectCreator<IStatistics>>();

        public List<DatabaseObjectCreator<IOperator>> GetOperators(List<string> schemaNames = null) =>
            new List<DatabaseObjectCreator<IOperator>>();

        public List<DatabaseObjectCreator<IOperatorFamily>> GetOperatorFamilies(List<string> schemaNames = null) =>
            new List<DatabaseObjectCreator<IOperatorFamily>>();

        public List<DatabaseObjectCreator<ITextSearchConfiguration>> GetTextSearchConfigurations(List<string> schemaNames = null) =>
            new List<DatabaseObjectCreator<ITextSearchConfiguration>>();

        public List<DatabaseObjectCreator<ITextSearchDictionary>> GetTextSearchDictionaries(List<string> schemaNames = null) =>
            new List<DatabaseObjectCreator<ITextSearchDictionary>>();

        public List<DatabaseObjectCreator<ITextSearchParser>> GetTextSearchParsers(List<string> schemaNames = null) =>
            new List<DatabaseObjectCreator<ITextSearchParser>>();

        public List<DatabaseObjectCreator<ITextSearchTemplate>> GetTextSearchTemplates(List<string> schemaNames = null) =>
            new List<DatabaseObjectCreator<ITextSearchTemplate>>();

        /// <summary>
        /// Cluster-wide kinds return a new empty list on every call, so this source contributes
        /// none of them.
        /// </summary>
        public List<DatabaseObjectCreator<IDatabase>> GetDatabases() => new List<DatabaseObjectCreator<IDatabase>>();
        public List<DatabaseObjectCreator<IRole>> GetRoles() => new List<DatabaseObjectCreator<IRole>>();
        public List<DatabaseObjectCreator<ITableSpace>> GetTablespaces() => new List<DatabaseObjectCreator<ITableSpace>>();
        public List<DatabaseObjectCreator<IPublication>> GetPublications() => new List<DatabaseObjectCreator<IPublication>>();
        public List<DatabaseObjectCreator<ISubscription>> GetSubscriptions() => new List<DatabaseObjectCreator<ISubscription>>();
        public List<DatabaseObjectCreator<IUserMapping>> GetUserMappings() => new List<DatabaseObjectCreator<IUserMapping>>();
        public List<DatabaseObjectCreator<IForeignDataWrapper>> GetForeignDataWrappers() => new List<DatabaseObjectCreator<IForeignDataWrapper>>();
        public List<DatabaseObjectCreator<IForeignServer>> GetForeignServers() => new List<DatabaseObjectCreator<IForeignServer>>();
        public List<DatabaseObjectCreator<ICast>> GetCasts() => new List<DatabaseObjectCreator<ICast>>();
        public List<DatabaseObjectCreator<IAccessMethod>> GetAccessMethods() => new List<DatabaseObjectCreator<IAccessMethod>>();
        /// <summary>
        /// Declared schemas are grouped by name without regard to case, and the first declaration's
        /// owner is kept. Object-referenced names are then added, and public is added last if
        /// absent. Each entry becomes a creator whose factory builds a new SqlFileSchema whenever
        /// it is invoked.
        /// </summary>
        public List<DatabaseObjectCreator<ISchema>> GetSchemas()
        {
            // Objects in the script may live in schemas that weren't declared with an explicit
            // CREATE SCHEMA. Surface each distinct schema referenced by any object as a schema
            // candidate as well.
            var byName = m_Schema.Schemas
                .GroupBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Owner, StringComparer.OrdinalIgnoreCase);

            // Null or empty names are skipped, as are names already present in any casing. An
            // empty owner is stored as a marker that later becomes pg_database_owner.
            void Add(string name)
            {
                if (!string.IsNullOrEmpty(name) && !byName.ContainsKey(name)) byName[name] = string.Empty;
            }

            // Only these eleven kinds are scanned. A schema named only by a collation, conversion,
            // extension, foreign table, event trigger or policy is not listed unless it is
            // declared.
            foreach (var t in m_Schema.Tables)            Add(t.SchemaName);
            foreach (var v in m_Schema.Views)             Add(v.SchemaName);
            foreach (var f in m_Schema.Functions)         Add(f.SchemaName);
            foreach (var s in m_Schema.Sequences)         Add(s.SchemaName);
            foreach (var e in m_Schema.Enums)             Add(e.SchemaName);
            foreach (var i in m_Schema.Indexes)           Add(i.SchemaName);
            foreach (var m in m_Schema.MaterializedViews) Add(m.SchemaName);
            foreach (var t in m_Schema.Triggers)          Add(t.SchemaName);
            foreach (var d in m_Schema.Domains)           Add(d.SchemaName);
            foreach (var c in m_Schema.CompositeTypes)    Add(c.SchemaName);
            foreach (var a in m_Schema.Aggregates)        Add(a.SchemaName);

            // The implicit `public` schema always exists in postgres.
            if (!byName.ContainsKey("public")) byName["public"] = "pg_database_owner";

            // The comment lookup compares names case-sensitively, and the declared key matches
            // because it comes from the group's first name. A declared public schema with a null
            // comment gets "standard public schema". A declared "PUBLIC" gets "", because the
            // public check here is case-sensitive while the earlier ContainsKey was not.
            return byName.Select(kv => new DatabaseObjectCreator<ISchema>(() => new SqlFileSchema
            {
                Name = kv.Key,
                Owner = string.IsNullOrEmpty(kv.Value) ? "pg_database_owner" : kv.Value,
                Comment = m_Schema.Schemas.FirstOrDefault(s => s.Name == kv.Key)?.Comment
                          ?? (kv.Key == "public" ? "standard public schema" : ""),
            })
            {
                // Schemas sit at the top level, so the creator carries an empty schema name.
                Name = kv.Key,
                SchemaName = string.Empty,
            }).ToList();
        }
        /// <summary>
        /// Server settings are not part of the script model, so this list is always empty.
        /// </summary>
        public List<DatabaseObjectCreator<IConfigurationParameters>> GetSettings() => new List<DatabaseObjectCreator<IConfigurationParameters>>();

        /// <summary>
        /// This is a script-built schema record. Oid stays 0, SchemaName is never set by
        /// GetSchemas, and Privileges starts as an empty list.
        /// </summary>
        private class SqlFileSchema : ISchema, INameable, IPrivileageable
        {
            public string Name { get; set; }
            public string SchemaName { get; set; }
            public string Owner { get; set; }
            public string Comment { get; set; }
            public uint Oid { get; set; }
            public List<ObjectAcl> Privileges { get; set; } = new List<ObjectAcl>();
        }

        /// <summary>
        /// Filter + map a typed list of parsed objects (all sharing <see cref="INameable"/>) into
        /// the DatabaseObjectCreator wrappers expected by the comparison pipeline.
        /// </summary>
        private static List<DatabaseObjectCreator<T>> Wrap<T>(
            List<T> items,
            Func<T, string> getName,
            Func<T, string> getSchema,
            List<string> schemaNames) where T : INameable
        {
            // A null or empty filter returns the caller's list itself rather than a copy.
            // Otherwise List.Contains matches schema names exactly and case-sensitively, so the
            // filter ["public"] drops objects in "Public".
            var filtered = (schemaNames == null || schemaNames.Count == 0)
                ? items
                : items.Where(i => schemaNames.Contains(getSchema(i))).ToList();

            // Name and SchemaName are computed once, when the list is built. The factory returns
            // the same parsed instance every time it runs.
            return filtered.Select(item => new DatabaseObjectCreator<T>(() => item)
            {
                Name = getName(item),
                SchemaName = getSchema(item),
            }).ToList();
        }
    }
}
