/*
 * Checks change scripts by running them. Two PostgreSQL test databases are compared, a plan is
 * built and formatted, the script is executed on the target side, and the databases are compared
 * again, expecting every comparison to be Identical. PlanChangeScript puts the planners in a fixed
 * list, adds a DependenciesPlanner fed with both catalogs' dependency data, and adds
 * TransactionPlanner at the end. ChangeScript chains CompareAll, PlanChangeScript and
 * PgScriptFormatter. AssertIdentical does the final comparison and includes the script in any
 * failure message. Further tests build a create script from one catalog, a scripts folder, a
 * rename taken from a querier, and the formatter's handling of single nodes and pre-rendered text.
 */
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Scripting;
using Scripting.Formatting;
using Scripting.Statements;
using Scripting.Statements.Create.Table;
using ScriptPlanning;
using Comparing.ComparableDatabaseObjects.Postgres;
using Xunit;

namespace Tests;

public class ScriptPlanningTests
{
    // The planners as the CLI's PgChangeScriptCreator (008) lists them, then dependencies and the transaction.
    internal static ScriptPlan PlanChangeScript(IEnumerable<Comparison.Comparison> comparisons, ScriptingDirection direction,
        PgCatalog xCatalog, PgCatalog yCatalog, ScriptingOptions options = null)
    {
        // Null options become defaults. The same options object is captured by the statement
        // factories in the list, so every create statement uses it.
        options ??= new ScriptingOptions();
        // Indexes are split on IsExclusion. Ordinary indexes get CREATE INDEX and DROP INDEX,
        // while exclusion ones are added and dropped as constraints. XObject ?? YObject takes
        // whichever side exists, and "is not { IsExclusion: true }" is also true when the object
        // is not an IIndex.
        List<Planner> planners =
        [
            new CreateTablePlanner(), new RenameTablePlanner(), new GrantPrivilegesPlanner(), new RevokePrivilegesPlanner(),
            new DropObjectPlanner<ITable>(KeyWords.TABLE, StatementType.DropTable),
            new AlterTablePlanner([
                new ReorderTableColumnsPlanner(), new DropRecreateTablePlanner(), new AddColumnPlanner(), new DropColumnPlanner(),
                new AlterColumnDataTypePlanner(), new AlterColumnDataTypeMaxLengthPlanner(), new AlterColumnDataTypePrecisionPlanner(),
                new AlterColumnDefaultPlanner(), new AlterColumnNullabilityPlanner(), new AlterColumnStatisticsPlanner(),
                new AlterColumnStoragePlanner(), new AlterColumnGeneratedIdentityPlanner(), new AlterColumnDataTypeSerialPlanner(),
                new AddParentsPlanner(), new DropParentsPlanner(), new AlterWithOidsPlanner(), new AlterTablespacePlanner(),
                new SetCommentPlanner(), new SetColumnCommentPlanner(), new AlterOwnerPlanner(), new AlterClusteredOnPlanner(),
                new AlterRowLevelSecurityPlanner(), new AlterRowLevelSecurityForcedPlanner(), new AddPrimaryKeyConstraintPlanner(),
                new RenamePrimaryKeyConstraintPlanner(), new AlterPrimaryKeyConstraintPlanner(), new AddUniqueConstraintPlanner(),
                new AlterUniqueConstraintPlanner(), new DropUniqueConstraintPlanner(), new AddCheckConstraintsPlanner(),
                new AlterCheckConstraintPlanner(), new DropCheckConstraintPlanner(), new CreatePartitionsPlanner(), new DropPartitionsPlanner()
            ]),
            new AddNewTableForeignKeyPlanner(),
            new AlterTablePlanner([
                new DropForeignKeyConstraintPlanner(), new AddForeignKeyConstraintPlanner(),
                new AlterForeignKeyDeferrabilityConstraintPlanner(), new AlterForeignKeyConstraintPlanner()]),
            new CreateEnumPlanner(),
            new AlterPlanner<IEnum>([new AddEnumValuePlanner(), new DropRecreateEnumPlanner()]),
            new DropEnumPlanner(),
            new AlterPlanner<IConfigurationParameters>([
                new CreateObjectPlanner<IConfigurationParameters>(StatementType.ConfigurationParameters, () => new SetConfigurationParameters())]),
            new CreateSchemaPlanner(),
            new DropObjectPlanner<ISchema>(KeyWords.SCHEMA, StatementType.DropSchema),
            new CreateObjectPlanner<IView>(StatementType.CreateView, () => new CreateViewStatement(options, false)),
            new DropObjectPlanner<IView>(KeyWords.VIEW, StatementType.DropView),
            new AlterPlanner<IView>([
                new CreateObjectPlanner<IView>(StatementType.CreateOrReplaceView, () => new CreateViewStatement(options, true), c =>
                {
                    // The view is replaced only when no column sub-comparison differs. A view
                    // whose query changes but keeps its columns passes. A view that gains a
                    // column, as v does in ChangeScriptAltersTablesEnumsViewsAndIndexes, makes
                    // this predicate false.
                    var subcomparisons = c.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.Column);
                    // A comparison with no column sub-comparisons at all counts as passing.
                    return subcomparisons.Count() == 0 || subcomparisons.All(s => s.Status() == DiffStatus.Identical);
                }),
                new DropRecreateViewPlanner()]),
            new CreateRolePlanner(),
            new CreateDomainPlanner(),
            new DropObjectPlanner<IDomain>(KeyWords.DOMAIN, StatementType.DropDomain),
            new DropObjectPlanner<IRange>(KeyWords.TYPE, StatementType.DropRange),
            new CreateExtensionPlanner(),
            new CreateObjectPlanner<IIndex>(StatementType.CreateIndex, () => new CreateIndexStatement(options), c => (c.XObject ?? c.YObject) as IIndex is not { IsExclusion: true }),
            new CreateObjectPlanner<IIndex>(StatementType.AddExclusionConstraint, () => new AddExclusionConstraintStatement(), c => (c.XObject ?? c.YObject) as IIndex is { IsExclusion: true }),
            new DropObjectPlanner<IIndex>(KeyWords.INDEX, StatementType.DropIndex, null, i => i.IsExclusion == false),
            new DropObjectPlanner<IIndex>(KeyWords.CONSTRAINT, StatementType.DropExclusionConstraint, () => new DropExclusionConstraintStatement(), i => i.IsExclusion),
            new AlterPlanner<IIndex>([new DropRecreateIndexPlanner()]),
            new CreateMaterializedViewPlanner(),
            new AlterPlanner<IMaterializedView>([
                new RefreshMaterializedViewPlanner(), new AlterMViewOwnerPlanner(), new AlterMViewTablespacePlanner(), new AlterMViewQueryPlanner()]),
            new DropMaterializedViewPlanner(),
            new CreateObjectPlanner<IFunction>(StatementType.CreateFunction, () => new CreateFunctionStatement(options)),
            new AlterPlanner<IFunction>([
                new CreateObjectPlanner<IFunction>(StatementType.CreateOrReplaceFunction, () => new CreateOrReplaceFunctionStatement(options), c =>
                {
                    // CREATE OR REPLACE FUNCTION is chosen only when the arguments are identical
                    // and neither the return type nor the comment differs. For example, f's body
                    // 'SELECT a + 1' against 'SELECT a + 2' passes, while a changed return type
                    // does not, since PostgreSQL cannot change it through CREATE OR REPLACE.
                    var subcomparisons = c.SubComparisons.Where(s => s.ComparisonObjectType == ComparisonObjectType.FunctionArgument);
                    if (subcomparisons.Count() == 0 || subcomparisons.All(s => s.Status() == DiffStatus.Identical))
                        return c.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.ReturnType) == false &&
                               c.Differences.Any(d => d.DifferenceProperty == DifferenceProperty.Comment) == false;
                    // Any argument difference makes the predicate false.
                    return false;
                }),
                new SetFunctionCommentPlaner(), new DropRecreateFunctionPlanner()]),
            new DropFunctionPlanner(),
            new CreateTriggerPlanner(),
            new DropObjectPlanner<ITrigger>(KeyWords.TRIGGER, StatementType.DropTrigger, () => new DropTriggerStatement()),
            new CreateObjectPlanner<ICompositeType>(StatementType.CreateCompositeType, () => new CreateCompositeTypeStatement(options)),
            new DropObjectPlanner<ICompositeType>(KeyWords.TYPE, StatementType.DropType),
            new CreateObjectPlanner<ISequence>(StatementType.CreateSequence, () => new CreateSequenceStatement(options)),
            new DropObjectPlanner<ISequence>(KeyWords.SEQUENCE, StatementType.DropSequence),
            new CreateObjectPlanner<IPolicy>(StatementType.CreatePolicy, () => new CreatePolicyStatement()),
            new DropObjectPlanner<IPolicy>(KeyWords.POLICY, StatementType.DropPolicy, () => new DropPolicyStatement()),
            new CreateObjectPlanner<IAggregate>(StatementType.CreateAggregate, () => new CreateAggregateStatement(options)),
            new DropObjectPlanner<IAggregate>(KeyWords.AGGREGATE, StatementType.DropAggregate, () => new DropAggregateStatement()),
            new CreateObjectPlanner<ICollation>(StatementType.CreateCollation, () => new CreateCollationStatement()),
            new CreateObjectPlanner<IRange>(StatementType.CreateRange, () => new CreateRangeStatement(options)),
            new CreateObjectPlanner<IStatistics>(StatementType.CreateStatistics, () => new CreateStatisticsStatement()),
        ];
        // Dependencies from both catalogs are combined, because a script going in either direction
        // drops objects from one side and creates objects from the other.
        var dependencies = xCatalog.PgDepends.Concat(yCatalog.PgDepends).ToList();
        // Rule-to-table dependencies and sequence ownerships are likewise combined from X and Y.
        planners.Add(new DependenciesPlanner(dependencies, comparisons,
            xCatalog.RuleTableDependencies.Concat(yCatalog.RuleTableDependencies).ToList(),
            xCatalog.SequenceOwnerships.Concat(yCatalog.SequenceOwnerships).ToList()));
        // TransactionPlanner is added after DependenciesPlanner, as the final entry in the list.
        planners.Add(new TransactionPlanner());
        // The direction decides which database the plan changes: Y under DeployingToY and X under
        // DeployingToX.
        return new ScriptPlanner(planners).Plan(comparisons, direction, options);
    }

    private static string ChangeScript(PgTestDatabase x, PgTestDatabase y, ScriptingDirection direction, ComparisonOptions options = null)
    {
        var comparisons = ComparisonTests.CompareAll(x, y, options);
        // Each database's catalog is read separately for the dependency data, in addition to the
        // comparisons.
        var plan = PlanChangeScript(comparisons, direction, ModelTests.ReadCatalog(x), ModelTests.ReadCatalog(y));
        return new PgScriptFormatter().Format(plan).ScriptText(null);
    }

    /// <summary>
    /// The failure message gives the object kind, name and status, followed by the script that was
    /// run, so a failing test shows what was executed.
    /// </summary>
    private static void AssertIdentical(PgTestDatabase x, PgTestDatabase y, string script, ComparisonOptions options = null) =>
        Assert.All(ComparisonTests.CompareAll(x, y, options), c => Assert.True(c.Status() == DiffStatus.Identical,
            $"{c.ComparisonObjectType.DisplayName} {c.Name}: {c.Status().DisplayName}\n{script}"));

    /// <summary>
    /// Against YSchema: same_t is equal, changed_t differs in amount's type and check, added_t and
    /// the index exist only here, dropped_v exists only in Y, and f differs in its body.
    /// </summary>
    public const string XSchema = @"
CREATE TABLE same_t (id integer PRIMARY KEY, name text);
CREATE TABLE changed_t (id integer PRIMARY KEY, amount integer CHECK (amount > 0), note text);
CREATE TABLE added_t (id integer);
CREATE INDEX changed_t_note_idx ON changed_t (note);
CREATE FUNCTION f(a integer) RETURNS integer LANGUAGE sql AS 'SELECT a + 1';
";
    public const string YSchema = @"
CREATE TABLE same_t (id integer PRIMARY KEY, name text);
CREATE TABLE changed_t (id integer PRIMARY KEY, amount bigint, note text);
CREATE VIEW dropped_v AS SELECT id FROM same_t;
CREATE FUNCTION f(a integer) RETURNS integer LANGUAGE sql AS 'SELECT a + 2';
";

    [Theory]
    [InlineData(ScriptingDirection.DeployingToY)]
    [InlineData(ScriptingDirection.DeployingToX)]
    public void ChangeScriptMakesTheTargetLikeTheSource(ScriptingDirection direction)
    {
        using var x = new PgTestDatabase(XSchema);
        using var y = new PgTestDatabase(YSchema);

        // The script is executed on the target side: y when deploying to Y and x otherwise.
        var script = ChangeScript(x, y, direction);
        (direction == ScriptingDirection.DeployingToY ? y : x).Execute(script);

        AssertIdentical(x, y, script);
    }

    [Theory]
    [InlineData(ScriptingDirection.DeployingToY)]
    [InlineData(ScriptingDirection.DeployingToX)]
    public void ChangeScriptCreatesAndDropsAWholeSchemaInDependencyOrder(ScriptingDirection direction)
    {
        // The whole sample schema against an empty database. Deploying to Y creates every object
        // and deploying to X drops every object, and each needs an order that dependencies allow.
        using var x = new PgTestDatabase(ModelTests.SampleSchema);
        using var y = new PgTestDatabase();

        var script = ChangeScript(x, y, direction);
        (direction == ScriptingDirection.DeployingToY ? y : x).Execute(script);

        AssertIdentical(x, y, script);
    }

    [Theory]
    [InlineData(ScriptingDirection.DeployingToY)]
    [InlineData(ScriptingDirection.DeployingToX)]
    public void ChangeScriptAltersTablesEnumsViewsAndIndexes(ScriptingDirection direction)
    {
        // Compared with y, x has one more enum value, a unique code, a foreign key, a NOT NULL
        // default, a longer varchar, a table comment, an extra view column and a descending index.
        // y has old_col, which x lacks.
        using var x = new PgTestDatabase(@"
CREATE TYPE mood AS ENUM ('sad', 'ok', 'happy');
CREATE TABLE parent (id integer PRIMARY KEY, code text UNIQUE);
CREATE TABLE child (id integer PRIMARY KEY, parent_id integer REFERENCES parent (id), qty integer NOT NULL DEFAULT 1,
    label varchar(20));
COMMENT ON TABLE child IS 'kids';
CREATE VIEW v AS SELECT id, qty FROM child;
CREATE INDEX child_qty_idx ON child (qty DESC);
");
        using var y = new PgTestDatabase(@"
CREATE TYPE mood AS ENUM ('sad', 'ok');
CREATE TABLE parent (id integer PRIMARY KEY, code text);
CREATE TABLE child (id integer PRIMARY KEY, parent_id integer, qty integer, label varchar(10), old_col text);
CREATE VIEW v AS SELECT id FROM child;
CREATE INDEX child_qty_idx ON child (qty);
");
        var script = ChangeScript(x, y, direction);
        (direction == ScriptingDirection.DeployingToY ? y : x).Execute(script);

        AssertIdentical(x, y, script);
    }

    // A column on one side only is the add/drop column planners' work: the reorder rebuild (which a view blocks) stays out.
    [Fact]
    public void ChangeScriptDropsAMiddleColumnThatShiftsTheOthersWithoutRebuildingTheTable()
    {
        // x lacks the middle column a, so dropping it from y moves b up one position while view v
        // still depends on b.
        using var x = new PgTestDatabase("CREATE TABLE t (id integer PRIMARY KEY, b text); CREATE VIEW v AS SELECT id, b FROM t;");
        using var y = new PgTestDatabase("CREATE TABLE t (id integer PRIMARY KEY, a text, b text); CREATE VIEW v AS SELECT id, b FROM t;");

        // Only DeployingToY is tested, which is the case where the column must be dropped from
        // under the view.
        var script = ChangeScript(x, y, ScriptingDirection.DeployingToY);
        y.Execute(script);

        AssertIdentical(x, y, script);
    }

    // A column comment that one side has not (IS NULL), storage on a column of the same type, and a VARIADIC function
    // with a comment (its signature names the VARIADIC argument).
    [Theory]
    [InlineData(ScriptingDirection.DeployingToY)]
    [InlineData(ScriptingDirection.DeployingToX)]
    public void ChangeScriptAltersCommentsStorageAndVariadicFunctions(ScriptingDirection direction)
    {
        // x has a non-default storage on d and a VARIADIC function with a comment. y has a comment
        // on column c, which x lacks, so deploying to Y must clear it.
        using var x = new PgTestDatabase(@"CREATE TABLE t (c text, d text);
ALTER TABLE t ALTER COLUMN d SET STORAGE MAIN;
CREATE FUNCTION vf(a integer, VARIADIC xs text[]) RETURNS integer LANGUAGE sql AS 'SELECT a';
COMMENT ON FUNCTION vf(integer, text[]) IS 'v';");
        using var y = new PgTestDatabase("CREATE TABLE t (c text, d text); COMMENT ON COLUMN t.c IS 'old';");

        var script = ChangeScript(x, y, direction);
        (direction == ScriptingDirection.DeployingToY ? y : x).Execute(script);

        AssertIdentical(x, y, script);
    }

    // In a schema off the search path: serial columns made from integer ones (OWNED BY names the schema), and a
    // reordered table with an ALWAYS identity, rebuilt (OVERRIDING SYSTEM VALUE) with the identity past the copied rows.
    [Fact]
    public void ChangeScriptMakesSerialAndIdentityColumnsThatGoOnCounting()
    {
        using var x = new PgTestDatabase(@"CREATE SCHEMA app; CREATE TABLE app.s (id serial, b serial);
CREATE TABLE app.r (id integer GENERATED ALWAYS AS IDENTITY PRIMARY KEY, a text, b text);");
        // y has plain NOT NULL integers where x has serials, and app.r's columns a and b in the
        // other order, with one row already present.
        using var y = new PgTestDatabase(@"CREATE SCHEMA app; CREATE TABLE app.s (id integer NOT NULL, b integer NOT NULL);
CREATE TABLE app.r (id integer GENERATED ALWAYS AS IDENTITY PRIMARY KEY, b text, a text); INSERT INTO app.r (b, a) VALUES ('b', 'a');");

        var script = ChangeScript(x, y, ScriptingDirection.DeployingToY);
        y.Execute(script);
        // These inserts succeed only if the serials now have sequence defaults and app.r's
        // identity continues past the row copied during the rebuild.
        y.Execute("INSERT INTO app.s DEFAULT VALUES; INSERT INTO app.r (a, b) VALUES ('a2', 'b2');");

        AssertIdentical(x, y, script);
    }

    // Each object of a live database through PgCreateScriptCreator, kinds in the order they can be created.
    private static string CreateScriptOfDatabase(PgCatalog catalog)
    {
        // The creator scripts each object on its own, with no comparison involved. The order of
        // the kinds below is what allows the script to run top to bottom.
        var creator = new PgCreateScriptCreator();
        var formatter = new PgScriptFormatter();
        var options = new ScriptingOptions();
        // This helper turns each creator the getter returns into its object. The second argument
        // is passed as null.
        IEnumerable<INameable> Objects<T>(Func<PgCatalog, List<string>, List<DatabaseObjectCreator<T>>> getter) where T : INameable =>
            getter(catalog, null).Select(c => (INameable)c.CreateObject());
        // The public schema is left out because an empty database already has it. After the
        // schemas come enums, domains, sequences, functions, tables, views, indexes and then
        // triggers.
        var objects = Objects(SchemasGetter.GetSchemas).Where(s => s.Name != "public")
            .Concat(Objects(EnumsGetter.GetEnums)).Concat(Objects(DomainsGetter.GetDomains))
            .Concat(Objects(SequencesGetter.GetSequences)).Concat(Objects(FunctionsGetter.GetFunctions))
            .Concat(Objects(TablesGetter.GetTables)).Concat(Objects(ViewsGetter.GetViews))
            .Concat(Objects(IndexesGetter.GetIndexes)).Concat(Objects(TriggersGetter.GetTriggers));
        // Each object is formatted into its own create statement, and the statements are joined
        // with newlines.
        return string.Join(Environment.NewLine, objects.Select(o => formatter.Format(creator.CreateChangeScript(options, o))));
    }

    [Fact]
    public void CreateScriptOfADatabaseBuildsItOnAnEmptyOne()
    {
        // Plus a TRUNCATE trigger and privileges on a column (GRANT SELECT ( amount ), UPDATE ( amount )).
        using var x = new PgTestDatabase(ModelTests.SampleSchema + @"
CREATE TRIGGER orders_truncated AFTER TRUNCATE ON app.orders FOR EACH STATEMENT EXECUTE FUNCTION app.touch();
GRANT SELECT (amount), UPDATE (amount) ON app.orders TO PUBLIC;");
        using var y = new PgTestDatabase();

        var script = CreateScriptOfDatabase(ModelTests.ReadCatalog(x));
        Assert.DoesNotContain("pg_attver", script);
        y.Execute(script);

        // Privileges are compared here too, so the column grants must survive the create script.
        AssertIdentical(x, y, script, new ComparisonOptions { IgnorePrivileges = false });
    }

    [Fact]
    public void ScriptsFolderHoldsOneFilePerObject()
    {
        using var x = new PgTestDatabase(ModelTests.SampleSchema);
        var output = Directory.CreateTempSubdirectory("pgc_scripts_");
        try
        {
            // The scripts folder is built from the catalog inside a temporary directory, which is
            // deleted in finally.
            var result = new ScriptsFolderCreator().Create(ModelTests.ReadCatalog(x), new ScriptsFolderOptions(), output);

            Assert.True(result.Success);
            // Paths are made relative, given forward slashes and sorted, so the list compares the
            // same way on every platform.
            var files = Directory.GetFiles(result.Directory.FullName, "*.sql", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(result.Directory.FullName, f).Replace('\\', '/')).OrderBy(f => f).ToList();
            // Only files under schemas/app are checked. Function files are named with their
            // argument lists, so overloads of a function get separate files.
            Assert.Equal(new[]
            {
                "schemas/app.sql", "schemas/app/domains/positive.sql", "schemas/app/enums/empty_enum.sql", "schemas/app/enums/mood.sql",
                "schemas/app/functions/add(a integer, b integer).sql", "schemas/app/functions/touch().sql",
                "schemas/app/indexes/orders_customer_idx.sql", "schemas/app/sequences/counter.sql", "schemas/app/tables/customer.sql",
                "schemas/app/tables/orders.sql", "schemas/app/triggers/orders_touch.sql", "schemas/app/views/big_orders.sql"
            }, files.Where(f => f.StartsWith("schemas/app")));
            Assert.DoesNotContain(files, f => f.Contains("multirange"));   // built-in casts are not the database's
            // The table's file begins with its CREATE TABLE statement.
            Assert.StartsWith("CREATE TABLE app.orders", File.ReadAllText(Path.Combine(result.Directory.FullName, "schemas/app/tables/orders.sql")));
        }
        finally
        {
            output.Delete(true);
        }
    }

    [Theory]
    [InlineData(ScriptingDirection.DeployingToY)]
    [InlineData(ScriptingDirection.DeployingToX)]
    public void ChangeScriptGrantsAndRevokesPrivileges(ScriptingDirection direction)
    {
        // Privileges are compared for this test, both when writing the script and when asserting.
        var options = new ComparisonOptions { IgnorePrivileges = false };
        // A function is named with its arguments, in the revoke as in the grant.
        const string f = "CREATE FUNCTION f(a integer) RETURNS integer LANGUAGE sql AS 'SELECT a';";
        using var x = new PgTestDatabase("CREATE TABLE t (id integer); GRANT SELECT, UPDATE ON t TO PUBLIC;" + f);
        // y has INSERT where x has UPDATE, and also grants EXECUTE on f. Deploying to Y must grant
        // UPDATE and revoke INSERT and EXECUTE, and deploying to X must do the reverse.
        using var y = new PgTestDatabase("CREATE TABLE t (id integer); GRANT SELECT, INSERT ON t TO PUBLIC;" + f +
            "GRANT EXECUTE ON FUNCTION f(integer) TO pg_monitor;");

        var script = ChangeScript(x, y, direction, options);
        (direction == ScriptingDirection.DeployingToY ? y : x).Execute(script);

        AssertIdentical(x, y, script, options);
    }

    [Theory]
    [InlineData(ScriptingDirection.DeployingToY)]
    [InlineData(ScriptingDirection.DeployingToX)]
    public void ChangeScriptRenamesATable(ScriptingDirection direction)
    {
        using var x = new PgTestDatabase("CREATE TABLE new_name (id integer);");
        using var y = new PgTestDatabase("CREATE TABLE old_name (id integer);");
        // The querier pairs new_name in X with old_name in Y, so the table comparison is treated
        // as a rename rather than a create plus a drop.
        var querier = new ComparisonTests.RenamedTables(new RenamedObject { XName = "new_name", XSchema = "public", YName = "old_name", YSchema = "public" });
        var tables = new List<Comparison.Comparison>();
        // Only tables are compared, from catalog-backed sources. The callbacks add each comparison
        // to tables and rethrow any exception passed to them, while the first does nothing and the
        // third returns false.
        new TableFullComparisonBuilder(new PgCatalogSchemaSource(ModelTests.ReadCatalog(x)), new PgCatalogSchemaSource(ModelTests.ReadCatalog(y)), null, null, querier)
            .Build(s => { }, tables.Add, () => false, e => throw e, new ComparisonOptions());

        var plan = PlanChangeScript(tables, direction, ModelTests.ReadCatalog(x), ModelTests.ReadCatalog(y));
        (direction == ScriptingDirection.DeployingToY ? y : x).Execute(new PgScriptFormatter().Format(plan).ScriptText(null));

        // The script text is not kept here, so an empty string is passed as the failure message.
        AssertIdentical(x, y, "");
    }

    [Fact]
    public void FormatterWritesANodeOnceAndPassesPreRenderedTextThrough()
    {
        var formatter = new PgScriptFormatter();
        // A single drop node for the table public.t.
        var node = new DropTableStatement().Build(new DatabaseObjects.Postgres.Table { SchemaName = "public", Name = "t" });

        // Formatting the node yields exactly one script statement.
        Assert.Single(formatter.Format(node).ScriptStatements());
        // A ScriptStatement built from finished text is formatted back to exactly that text.
        Assert.Equal("ALTER TABLE t DROP COLUMN c;", formatter.Format(new ScriptStatement(StatementType.DropColumn, "ALTER TABLE t DROP COLUMN c;")));
    }
}
