/*
 * Checks that the statement builders and SQL writers, given objects that the makers build from a
 * live PostgreSQL catalog, emit SQL that runs and rebuilds the same objects. Read turns a test
 * database's catalog into a Sample holding one object of each kind. CreateStatements renders their
 * CREATE statements to text through Text, so two databases can be compared by the text of their
 * statements. The round-trip test creates a source database, replays its statements into an empty
 * one, compares the two, then drops the objects and checks the catalog. A second test does the
 * same through the SQL writers, and a third runs ALTER DATABASE statements on the server
 * connection and reads the setting back.
 */
using Catalogs;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Scripting;
using Npgsql;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Alter.Database;
using Scripting.Statements.Alter.Table;
using Scripting.Statements.Create.Table;
using Xunit;

namespace Tests;

public class ScriptingTests
{
    // ModelTests.SampleSchema plus the less common branches: deferrable key constraints, index storage parameters
    // (one not a number), a restrictive policy and an INSTEAD OF trigger.
    const string Constraints = @"
ALTER TABLE app.orders DROP CONSTRAINT orders_pkey;
ALTER TABLE app.orders ADD CONSTRAINT orders_pkey PRIMARY KEY (id) WITH (fillfactor = 70, deduplicate_items = off) DEFERRABLE;
ALTER TABLE app.orders ADD CONSTRAINT orders_amount_key UNIQUE (amount) DEFERRABLE INITIALLY DEFERRED;
";
    /// <summary>
    /// Appended after SampleSchema and Constraints, and only runs if SampleSchema has already
    /// created app.orders, app.big_orders and app.touch. PostgreSQL accepts INSTEAD OF triggers
    /// only on views, so app.big_orders has to be a view.
    /// </summary>
    const string PolicyAndTrigger = @"
CREATE POLICY big_only ON app.orders AS RESTRICTIVE USING (amount > 100);
CREATE TRIGGER big_orders_insert INSTEAD OF INSERT ON app.big_orders FOR EACH ROW EXECUTE FUNCTION app.touch();
";

    // The SQL text of a statement's parse tree: its terminals in order, string constants in quotes. In the
    // product 003's PgScriptFormatter does this (with layout); it is not in the build yet.
    static string Text(Node node)
    {
        // Leaf terminals return their value as is. Nonterminals join their children's text with
        // single spaces and drop empty results, so empty subtrees add no doubled spaces: children
        // "a", "", "b" give "a b", and under STRING_CONSTANT they give "'a b'".
        if (!node.IsNonTerminal) return node.Value;
        var text = string.Join(" ", node.Children.Select(Text).Where(t => t.Length > 0));
        return node.NonTerminalType == NonTerminalType.STRING_CONSTANT ? "'" + text + "'" : text;
    }

    /// <summary>
    /// The objects Read picks out, one per kind that the tests script, create or drop.
    /// </summary>
    sealed record Sample(ISchema Schema, IEnum Mood, ISequence Counter, ITable Customer, ITable Orders, IIndex Index,
        IView View, IFunction Add, IFunction Touch, IPolicy Policy, ITrigger Trigger);

    static Sample Read(PgTestDatabase database)
    {
        // Each Single below throws unless the catalog holds exactly one match, so the sample
        // schema must have one view, one policy, one enum named mood, and so on. ToDictionary
        // throws on two tables with the same name, even in different schemas.
        var catalog = ModelTests.ReadCatalog(database);
        var tables = catalog.PgClassOrdinaryTables.Values
            .Select(t => new TableMaker().CreateTable(catalog.PgInheritances, catalog.PgOrdinaryTableAttributes,
                catalog.PgCheckConstraints, catalog.PgUniqueConstraints, catalog.PgFkConstraints,
                catalog.PgFkReferencedColumns, catalog.PgTablePartitions, t))
            .ToDictionary(t => t.Name);
        // Materialised once because it is searched twice. Function names carry their argument
        // list, hence the match on the "add(" and "touch(" prefixes.
        var functions = catalog.PgFunctions.Values.Select(f => new FunctionMaker().CreateFunction(f, catalog.PgFunctionArgumentTypes)).ToList();
        return new Sample(
            new SchemaFactory().CreateSchema(catalog.PgNamespaces.Values.Single(n => n.NspName == "app")),
            catalog.PgEnumTypes.Values.Select(e => EnumMaker.Create(e, catalog.PgEnumLabels)).Single(e => e.Name == "mood"),
            catalog.PgSequences.Values.Select(SequenceFactory.Create).Single(s => s.Name == "counter"),
            tables["customer"], tables["orders"],
            catalog.PgClassIndexes.Values.Select(i => IndexMaker.CreateIndex(i, catalog.PgClassIndexAttributes, catalog.PgOpClasses)).Single(i => i.Name == "orders_customer_idx"),
            new ViewMaker().CreateView(catalog.PgClassViews.Values.Single(), catalog.ViewDependencies, catalog.PgViewAttributes),
            functions.Single(f => f.Name.StartsWith("add(")), functions.Single(f => f.Name.StartsWith("touch(")),
            PolicyFactory.Create(catalog.PgPolicies.Values.SelectMany(p => p).Single(), catalog.PgPolicyRoles),
            new TriggerMaker().CreateTrigger(catalog.PgV2Triggers.Values.Single(t => t.TgName == "big_orders_insert")));
    }

    static List<string> CreateStatements(Sample o)
    {
        // The list order is the order the statements are executed in the empty target, so each
        // object follows what it uses: the schema first, the enum and sequence before the tables,
        // customer before orders, and the index, view, policy and trigger after the tables and
        // functions they name.
        var options = new ScriptingOptions();
        return new List<Node>
        {
            new CreateSchemaStatement(options).Build(o.Schema),
            new CreateEnumStatement(options).Build(o.Mood),
            new CreateSequenceStatement(options).Build(o.Counter),
            new CreateTableStatement(options).Build(o.Customer),
            new CreateTableStatement(options).Build(o.Orders),
            new CreateIndexStatement(options).Build(o.Index),
            new CreateViewStatement(options).Build(o.View),
            new CreateFunctionStatement(options).Build(o.Add),
            new CreateFunctionStatement(options).Build(o.Touch),
            new CreatePolicyStatement().Build(o.Policy),
            new CreateTriggerStatement().Build(o.Trigger),
        }.Select(Text).ToList();
    }

    [Fact]
    public void StatementsBuiltForObjectsReadFromADatabaseRecreateThemAndDropThem()
    {
        using var source = new PgTestDatabase(ModelTests.SampleSchema + Constraints + PolicyAndTrigger);
        // Constraints makes the source hold DEFERRABLE keys and index storage parameters, so the
        // comparison below covers those branches of the builders.
        var statements = CreateStatements(Read(source));

        using var target = new PgTestDatabase();
        // Runs in the CreateStatements order; a statement that fails throws and ends the test.
        foreach (var sql in statements) target.Execute(sql);
        // Equal only if every property the builders render survived the trip: the target is read
        // through the same makers and rendered the same way.
        Assert.Equal(statements, CreateStatements(Read(target)));

        // Read again so the drop statements are built from the target's own objects.
        var o = Read(target);
        // Dependents go first: the trigger before the function it executes, the view and index
        // before the tables, orders before customer, and the enum last.
        foreach (var drop in new[]
                 {
                     new DropTriggerStatement().Build(o.Trigger), new DropPolicyStatement().Build(o.Policy),
                     new DropObjectStatement<IView>(KeyWords.VIEW).Build(o.View), new DropObjectStatement<IIndex>(KeyWords.INDEX).Build(o.Index),
                     new DropTableStatement().Build(o.Orders), new DropTableStatement().Build(o.Customer),
                     new DropFunctionStatement().Build(o.Add), new DropFunctionStatement().Build(o.Touch),
                     new DropObjectStatement<ISequence>(KeyWords.SEQUENCE).Build(o.Counter), new DropEnumStatement().Build(o.Mood),
                 })
            target.Execute(Text(drop));
        // The app schema itself is not dropped, so only tables, enums and the two functions are
        // checked.
        var left = ModelTests.ReadCatalog(target);
        Assert.Empty(left.PgClassOrdinaryTables);
        Assert.Empty(left.PgEnumTypes);
        Assert.DoesNotContain(left.PgFunctions.Values, f => f.ProName is "add" or "touch");
    }

    [Fact]
    public void SqlWritersForObjectsReadFromADatabaseRunOnAnEmptyOne()
    {
        // The writers leave out DEFERRABLE and index storage parameters, so Constraints stays out here.
        using var source = new PgTestDatabase(ModelTests.SampleSchema + PolicyAndTrigger);
        // Read once; the same objects feed the writers and the expected statements below.
        var o = Read(source);
        var options = new ScriptingOptions();
        using var target = new PgTestDatabase();
        // The foreign keys of orders come from their own writer, which runs only after both tables
        // exist.
        foreach (var sql in new[]
                 {
                     CreateSchemaSqlWriter.Write(o.Schema, options), CreateEnumSqlWriter.Write(o.Mood, options),
                     CreateSequenceSqlWriter.Write(o.Counter, options), CreateTableSqlWriter.Write(o.Customer, options),
                     CreateTableSqlWriter.Write(o.Orders, options), AddForeignKeySqlWriter.Write(o.Orders),
                     CreateIndexSqlWriter.Write(o.Index, options), CreateViewSqlWriter.Write(o.View, options),
                     CreateFunctionSqlWriter.Write(o.Add, options), CreateFunctionSqlWriter.Write(o.Touch, options),
                     CreatePolicySqlWriter.Write(o.Policy), CreateTriggerSqlWriter.Write(o.Trigger),
                 })
            target.Execute(sql);
        // The builders serve as a common rendering, so the writers' output is judged by what the
        // target catalog holds after running it.
        Assert.Equal(CreateStatements(o), CreateStatements(Read(target)));
    }

    // What 003's database planners hand over: the tablespace planner sets DatabaseToAlter, not Name.
    sealed class DatabaseChange : IDatabaseConfigurationParameterDifference, IDatabaseTablespaceDifference
    {
        public string Name { get; set; }
        public string SchemaName { get; set; }
        public string Comment { get; set; }
        public uint Oid { get; set; }
        public bool ParameterIsDifferent { get; set; }
        public string ParameterName { get; set; }
        public object ParameterValue { get; set; }
        public string NewTablespaceName { get; set; }
        public string DatabaseToAlter { get; set; }
    }

    [Fact]
    public void AlterDatabaseStatementsRunOnTheServer()
    {
        // A fresh database whose name the ALTER statements target; it is not connected to here.
        using var database = new PgTestDatabase();
        var parameter = new DatabaseChange { Name = database.Name, ParameterIsDifferent = true, ParameterName = "work_mem", ParameterValue = "8MB" };
        // pg_default exists on every PostgreSQL server, so no tablespace has to be created for the
        // statement to run.
        var tablespace = new DatabaseChange { DatabaseToAlter = database.Name, NewTablespaceName = "pg_default" };
        // Both statements run through the server connection, not the altered database: PostgreSQL
        // refuses SET TABLESPACE on the database the session is connected to.
        PgTestDatabase.Execute(PgTestDatabase.ServerConnectionString, Text(new AlterDatabaseConfigurationParameterStatement().Build(parameter)));
        PgTestDatabase.Execute(PgTestDatabase.ServerConnectionString, Text(new AlterDatabaseTablespaceStatement().Build(tablespace)));

        using var connection = new NpgsqlConnection(PgTestDatabase.ServerConnectionString);
        connection.Open();
        using var command = new NpgsqlCommand(
            "SELECT s.setconfig FROM pg_db_role_setting s JOIN pg_database d ON d.oid = s.setdatabase WHERE d.datname = @name", connection);
        command.Parameters.AddWithValue("name", database.Name);
        // setconfig is a text[] of name=value pairs, which Npgsql returns as string[]; if no row
        // matched, ExecuteScalar yields null and the assertion fails.
        Assert.Equal(new[] { "work_mem=8MB" }, (string[])command.ExecuteScalar());
    }
}
