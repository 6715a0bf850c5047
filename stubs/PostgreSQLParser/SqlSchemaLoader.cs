// Stand-in for the PostgreSQLParser library, which this source does not hold and which no served package
// provides. A small working replacement: it reads the DDL that `pg_dump --schema-only` writes (and hand-written
// files of the same statements) for schemas, tables (columns, defaults, NOT NULL, primary key, unique, check and
// foreign-key constraints, also when added by ALTER TABLE ... ADD CONSTRAINT), views, materialized views, indexes,
// sequences, functions and procedures, enums, domains, composite types, triggers, extensions, owners and comments,
// into the DatabaseObjects.Postgres classes the 002 makers build from a live database, with the same values.
// A statement it doesn't know is skipped, not guessed.
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace PostgreSQLParser
{
    public class SqlSchema
    {
        public List<ITable> Tables { get; } = new List<ITable>();
        public List<IView> Views { get; } = new List<IView>();
        public List<IMaterializedView> MaterializedViews { get; } = new List<IMaterializedView>();
        public List<IFunction> Functions { get; } = new List<IFunction>();
        public List<IAggregate> Aggregates { get; } = new List<IAggregate>();
        public List<IIndex> Indexes { get; } = new List<IIndex>();
        public List<ITrigger> Triggers { get; } = new List<ITrigger>();
        public List<IPolicy> Policies { get; } = new List<IPolicy>();
        public List<IEventTrigger> EventTriggers { get; } = new List<IEventTrigger>();
        public List<IEnum> Enums { get; } = new List<IEnum>();
        public List<IDomain> Domains { get; } = new List<IDomain>();
        public List<ICompositeType> CompositeTypes { get; } = new List<ICompositeType>();
        public List<ISequence> Sequences { get; } = new List<ISequence>();
        public List<ICollation> Collations { get; } = new List<ICollation>();
        public List<IConversion> Conversions { get; } = new List<IConversion>();
        public List<IExtension> Extensions { get; } = new List<IExtension>();
        public List<IForeignTable> ForeignTables { get; } = new List<IForeignTable>();
        public List<ISchema> Schemas { get; } = new List<ISchema>();
    }

    public class SqlSchemaLoader
    {
        public SqlSchema LoadFromString(string sql)
        {
            return new SqlDdlReader().Read(sql ?? string.Empty);
        }

        public SqlSchema LoadFromFile(string path)
        {
            return LoadFromString(File.ReadAllText(path));
        }

        public SqlSchema LoadFromFolder(string path)
        {
            var files = Directory.GetFiles(path, "*.sql", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal);
            return LoadFromString(string.Join(";\n", files.Select(File.ReadAllText)));
        }
    }
}
