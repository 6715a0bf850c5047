/*
 * Compares two live PostgreSQL test databases through the schema-comparison builders and checks
 * the resulting tree of comparisons. CompareAll reads each database's catalog, wraps it as a
 * schema source and runs one FullComparisonBuilder over a builder for each object kind, collecting
 * the top-level comparisons and any errors. Find then picks one comparison by kind and name
 * prefix. The tests cover tables, columns, constraints, indexes, views and functions, identical
 * databases, paired schemas of different names, privileges, procedures, and a table rename
 * supplied by a querier.
 */
using Comparing.ComparableDatabaseObjects.Postgres;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using ScriptPlanning;
using Xunit;

namespace Tests;

public class ComparisonTests
{
    // Every builder, as the backend's PgComparisonCreator lists them.
    internal static List<Comparison.Comparison> CompareAll(PgTestDatabase xDatabase, PgTestDatabase yDatabase,
        ComparisonOptions options = null, string xSchema = null, string ySchema = null)
    {
        ISchemaSource x = new PgCatalogSchemaSource(ModelTests.ReadCatalog(xDatabase));
        ISchemaSource y = new PgCatalogSchemaSource(ModelTests.ReadCatalog(yDatabase));
        var comparisons = new List<Comparison.Comparison>();
        var errors = new List<Exception>();
#pragma warning disable CS0618
        new FullComparisonBuilder(
            new TableFullComparisonBuilder(x, y, xSchema, ySchema, null), new ViewFullComparisonBuilder(x, y, xSchema, ySchema),
            new MaterializedViewComparisonBuilder(x, y, xSchema, ySchema), new TriggerFullComparisonBuilder(x, y, xSchema, ySchema),
            new FunctionFullComparisonBuilder(x, y, xSchema, ySchema), new ProcedureFullComparisonBuilder(x, y, xSchema, ySchema),
            new IndexFullComparisonBuilder(x, y, xSchema, ySchema), new CompositeTypeComparisonBuilder(x, y, xSchema, ySchema),
            new EnumComparisonBuilder(x, y, xSchema, ySchema), new DomainFullComparisonBuilder(x, y, xSchema, ySchema),
            new ConversionComparisonBuilder(x, y, xSchema, ySchema), new OperatorFamilyComparisonBuilder(x, y, xSchema, ySchema),
            new TextSearchParserComparisonBuilder(x, y, xSchema, ySchema), new TextSearchTemplateComparisonBuilder(x, y, xSchema, ySchema),
            new TextSearchDictionaryComparisonBuilder(x, y, xSchema, ySchema), new TextSearchConfigurationComparisonBuilder(x, y, xSchema, ySchema),
            new StatisticsComparisonBuilder(x, y, xSchema, ySchema), new PolicyComparisonBuilder(x, y, xSchema, ySchema),
            new CollationComparisonBuilder(x, y, xSchema, ySchema), new SequenceComparisonBuilder(x, y, xSchema, ySchema),
            new OperatorComparisonBuilder(x, y, xSchema, ySchema), new ForeignTableComparisonBuilder(x, y, xSchema, ySchema),
            new AggregateComparisonBuilder(x, y, xSchema, ySchema), new RangeComparisonBuilder(x, y, xSchema, ySchema),
            new ExtensionFullComparisonBuilder(x, y, xSchema, ySchema), new RoleFullComparisonBuilder(x, y),
            new DatabaseFullComparisonBuilder(x, y), new UserMappingComparisonBuilder(x, y), new PublicationComparisonBuilder(x, y),
            new SubscriptionComparisonBuilder(x, y), new TablespaceComparisonBuilder(x, y), new ForeignServerComparisonBuilder(x, y),
            new EventTriggerComparisonBuilder(x, y), new ForeignDataWrapperComparisonBuilder(x, y),
            new AccessMethodComparisonBuilder(x, y, "", ""), new CastComparisonBuilder(x, y), new SchemaFullComparisonBuilder(x, y),
            new SettingsFullComparisonBuilder(x, y)
        ).Build(s => { }, comparisons.Add, errors.Add, () => false, options ?? new ComparisonOptions());
#pragma warning restore CS0618
        // Builder errors go to a list instead of being thrown, and that list must be empty.
        Assert.Empty(errors);
        return comparisons;
    }

    /// <summary>
    /// Matches by prefix, so names with more text after the given one still match; Assert.Single
    /// fails if no comparison or several comparisons of that kind match. A Table search for
    /// changed_t, for example, does not match the index changed_t_note_idx, which is of another
    /// kind.
    /// </summary>
    private static Comparison.Comparison Find(List<Comparison.Comparison> comparisons, ComparisonObjectType type, string name) =>
        Assert.Single(comparisons, c => c.ComparisonObjectType == type && c.Name.StartsWith(name));

    [Fact]
    public void ComparesTwoDatabases()
    {
        // The table shared by both sides must compare identical; the rest of each script holds the
        // differences asserted below.
        const string common = @"
CREATE TABLE same_t (id integer PRIMARY KEY, name text);
";
        using var x = new PgTestDatabase(common + @"
CREATE TABLE changed_t (id integer PRIMARY KEY, amount integer CHECK (amount > 0), note text);
CREATE TABLE added_t (id integer);
CREATE INDEX changed_t_note_idx ON changed_t (note);
CREATE FUNCTION f(a integer) RETURNS integer LANGUAGE sql AS 'SELECT a + 1';
");
        using var y = new PgTestDatabase(common + @"
CREATE TABLE changed_t (id integer PRIMARY KEY, amount bigint, note text);
CREATE VIEW dropped_v AS SELECT id FROM same_t;
CREATE FUNCTION f(a integer) RETURNS integer LANGUAGE sql AS 'SELECT a + 2';
");
        var comparisons = CompareAll(x, y);

        Assert.Equal(DiffStatus.Identical, Find(comparisons, ComparisonObjectType.Table, "same_t").Status());
        // Status is read from X's side: a table only in X is OnlyInX, a view only in Y is OnlyInY,
        // and the index on changed_t, created only in X, is OnlyInX.
        Assert.Equal(DiffStatus.OnlyInX, Find(comparisons, ComparisonObjectType.Table, "added_t").Status());
        Assert.Equal(DiffStatus.OnlyInY, Find(comparisons, ComparisonObjectType.View, "dropped_v").Status());
        Assert.Equal(DiffStatus.OnlyInX, Find(comparisons, ComparisonObjectType.Index, "changed_t_note_idx").Status());

        var table = Find(comparisons, ComparisonObjectType.Table, "changed_t");
        Assert.Equal(DiffStatus.Different, table.Status());
        // Only two of changed_t's sub-comparisons differ: the CHECK on amount, which exists only
        // in X, and the amount column itself; id, note and the primary key compare identical.
        var changed = table.SubComparisons.Where(s => s.Status() != DiffStatus.Identical).ToList();
        Assert.Equal(2, changed.Count);
        var check = Assert.Single(changed, s => s.ComparisonObjectType == ComparisonObjectType.CheckConstraint);
        Assert.Equal(DiffStatus.OnlyInX, check.Status());
        var column = Assert.Single(changed, s => s.ComparisonObjectType == ComparisonObjectType.Column);
        Assert.Equal("amount", column.Name);
        var dataType = Assert.Single(column.Differences, d => d.DifferenceProperty == DifferenceProperty.ColumnDatatype);
        // The column difference carries the type names as PostgreSQL prints them, integer in X and
        // bigint in Y.
        Assert.Equal(("integer", "bigint"), (dataType.XValue, dataType.YValue));

        var function = Find(comparisons, ComparisonObjectType.Function, "f");
        Assert.Equal(DiffStatus.Different, function.Status());
        // The two functions differ only in their body, so the single difference is the definition.
        Assert.Equal(DifferenceProperty.Definition, Assert.Single(function.Differences).DifferenceProperty);

        // Every comparison outside the six named objects must be identical, including those for
        // kinds that neither script touches.
        Assert.All(comparisons.Where(c => !new[] { "same_t", "added_t", "changed_t", "dropped_v", "changed_t_note_idx", "f" }
                .Any(n => c.Name.StartsWith(n))),
            c => Assert.Equal(DiffStatus.Identical, c.Status()));
    }

    [Fact]
    public void TwoIdenticalDatabasesHaveNoDifference()
    {
        using var x = new PgTestDatabase(ModelTests.SampleSchema);
        using var y = new PgTestDatabase(ModelTests.SampleSchema);

        // Privileges are compared here too, so the identical schemas must also have identical
        // grants.
        var comparisons = CompareAll(x, y, new ComparisonOptions { IgnorePrivileges = false });

        // Besides every status being identical, the customer table must appear with four column
        // sub-comparisons and no foreign key one.
        Assert.Contains(comparisons, c => c.ComparisonObjectType == ComparisonObjectType.Table && c.Name == "customer"
                                          && c.SubComparisons.Any(s => s.ComparisonObjectType == ComparisonObjectType.ForeignKeyConstraint) == false
                                          && c.SubComparisons.Count(s => s.ComparisonObjectType == ComparisonObjectType.Column) == 4);
        Assert.All(comparisons, c => Assert.True(c.Status() == DiffStatus.Identical, $"{c.ComparisonObjectType} {c.Name}: {c.Status()}"));
    }

    [Fact]
    public void ComparesOneSchemaWithAnotherOfAnotherName()
    {
        using var x = new PgTestDatabase("CREATE SCHEMA a; CREATE TABLE a.t (id integer);");
        using var y = new PgTestDatabase("CREATE SCHEMA b; CREATE TABLE b.t (id integer); CREATE TABLE public.other (id integer);");
        // Pairing schema a with b lets objects under different schema names match; the builders
        // also receive a and b, so public.other in Y is left out and one table remains.
        var options = new ComparisonOptions { PairedSchemas = { new SchemaPair { XSchema = "a", YSchema = "b" } } };

        var tables = CompareAll(x, y, options, "a", "b").Where(c => c.ComparisonObjectType == ComparisonObjectType.Table);

        Assert.Equal(DiffStatus.Identical, Assert.Single(tables).Status());
    }

    [Fact]
    public void PrivilegesAreComparedUnlessIgnoredAndProceduresApartFromFunctions()
    {
        using var x = new PgTestDatabase(@"CREATE TABLE t (id integer); GRANT SELECT ON t TO PUBLIC;
CREATE PROCEDURE p() LANGUAGE sql AS 'SELECT 1';");
        using var y = new PgTestDatabase(@"CREATE TABLE t (id integer); REVOKE ALL ON t FROM PUBLIC;
CREATE PROCEDURE p() LANGUAGE sql AS 'SELECT 2';");

        // With default options the GRANT difference goes unnoticed, so privileges count only once
        // IgnorePrivileges is set to false.
        Assert.Equal(DiffStatus.Identical, Find(CompareAll(x, y), ComparisonObjectType.Table, "t").Status());
        var comparisons = CompareAll(x, y, new ComparisonOptions { IgnorePrivileges = false });
        // With privileges compared, the table has one differing ACL sub-comparison: the PUBLIC
        // grant exists only in X and has a single SELECT privilege beneath it.
        var acl = Assert.Single(Find(comparisons, ComparisonObjectType.Table, "t").SubComparisons,
            s => s.ComparisonObjectType == ComparisonObjectType.AclItem && s.Status() != DiffStatus.Identical);
        Assert.Equal(("PUBLIC", DiffStatus.OnlyInX), (((ObjectAcl)acl.XObject).Grantee, acl.Status()));
        Assert.Equal("SELECT", Assert.Single(acl.SubComparisons).Name);

        Assert.Equal(DiffStatus.Different, Find(comparisons, ComparisonObjectType.Procedure, "p").Status());
        // Procedures come back as Procedure comparisons, and none is listed as a Function.
        Assert.DoesNotContain(comparisons, c => c.ComparisonObjectType == ComparisonObjectType.Function);
    }

    /// <summary>
    /// A querier that reports a fixed list of renamed objects and returns no rename info for any
    /// single lookup.
    /// </summary>
    internal class RenamedTables(params RenamedObject[] renamed) : IComparisonModelsQuerier
    {
        public List<RenamedObject> GetRenamedObjects() => renamed.ToList();
        public RenamedObject GetRenamedInfo(string XName, string XSchema, Catalogs.Oid XOid) => null;
    }

    [Fact]
    public void ARenamedTablePairsWithItsOldName()
    {
        using var x = new PgTestDatabase("CREATE TABLE new_name (id integer);");
        using var y = new PgTestDatabase("CREATE TABLE old_name (id integer);");
        var querier = new RenamedTables(new RenamedObject { XName = "new_name", XSchema = "public", YName = "old_name", YSchema = "public" });
        var tables = new List<Comparison.Comparison>();

        // Only the table builder runs here. Its Build takes the cancel check before the error
        // callback, and errors are rethrown so any failure ends the test.
        new TableFullComparisonBuilder(new PgCatalogSchemaSource(ModelTests.ReadCatalog(x)), new PgCatalogSchemaSource(ModelTests.ReadCatalog(y)), null, null, querier)
            .Build(s => { }, tables.Add, () => false, e => throw e, new ComparisonOptions());

        // The renamed pair gives one comparison instead of one OnlyInX and one OnlyInY, and it
        // differs only in its name: new_name in X against old_name in Y.
        var table = Assert.Single(tables);
        Assert.Equal(DiffStatus.Different, table.Status());
        var name = Assert.Single(table.Differences);
        Assert.Equal(("Name", "new_name", "old_name"), (name.PropertyName, name.XValue, name.YValue));
    }
}
