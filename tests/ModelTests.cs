/*
 * Reads a live database built from SampleSchema into a PgCatalog. It then checks that the maker
 * and factory classes turn the catalog rows into tables, views, functions, indexes, sequences,
 * enums, domains, triggers and roles with the expected properties. ReadCatalog connects to a
 * PgTestDatabase, builds queries from SnapshotOptions that include roles, and passes the
 * connection and server version to CatalogBuilder. ScriptPlanningTests reuses both ReadCatalog and
 * SampleSchema.
 */
using CatalogBuilders;
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Npgsql;
using Snapshotting;
using Xunit;

namespace Tests;

public class ModelTests
{
    /// <summary>
    /// Includes edge cases the tests rely on: an enum with no labels, a sequence with non-default
    /// START and INCREMENT, a serial and a UNIQUE column, an ON DELETE CASCADE foreign key and a
    /// trigger whose function returns NEW.
    /// </summary>
    public const string SampleSchema = @"
CREATE SCHEMA app;
CREATE TYPE app.mood AS ENUM ('sad', 'ok', 'happy');
CREATE TYPE app.empty_enum AS ENUM ();
CREATE DOMAIN app.positive AS integer CHECK (VALUE > 0);
CREATE SEQUENCE app.counter START 10 INCREMENT 5;
CREATE TABLE app.customer (
    id serial PRIMARY KEY,
    email text NOT NULL UNIQUE,
    mood app.mood DEFAULT 'ok',
    age integer CHECK (age >= 0)
);
CREATE TABLE app.orders (
    id integer PRIMARY KEY,
    customer_id integer NOT NULL REFERENCES app.customer(id) ON DELETE CASCADE,
    amount numeric(10,2) DEFAULT 0
);
CREATE INDEX orders_customer_idx ON app.orders (customer_id);
CREATE VIEW app.big_orders AS SELECT id, amount FROM app.orders WHERE amount > 100;
CREATE FUNCTION app.add(a integer, b integer) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT a + b';
CREATE FUNCTION app.touch() RETURNS trigger LANGUAGE plpgsql AS 'BEGIN RETURN NEW; END';
CREATE TRIGGER orders_touch BEFORE INSERT OR UPDATE ON app.orders FOR EACH ROW EXECUTE FUNCTION app.touch();
";

    public static PgCatalog ReadCatalog(PgTestDatabase database)
    {
        // The connection is disposed when the method returns, so Build has to finish all its
        // reading before then.
        using var connection = database.Open();
        // CompareRoles is set so the catalog includes roles, which the role assertion near the end
        // needs.
        var options = new SnapshotOptions { ObjectsToInclude = new ObjectTypeFilterOptions { CompareRoles = true } };
        var builder = new CatalogBuilder(new Queries(options), options.ObjectsToInclude);
        return builder.Build(connection, connection.PostgreSqlVersion);
    }

    [Fact]
    public void ReadsTheObjectsOfALiveDatabase()
    {
        using var database = new PgTestDatabase(SampleSchema);
        var catalog = ReadCatalog(database);

        // Keyed by bare table name, so ToDictionary would throw if two schemas held a table of the
        // same name; the sample has only customer and orders.
        var tables = catalog.PgClassOrdinaryTables.Values
            .Select(t => new TableMaker().CreateTable(catalog.PgInheritances, catalog.PgOrdinaryTableAttributes,
                catalog.PgCheckConstraints, catalog.PgUniqueConstraints, catalog.PgFkConstraints,
                catalog.PgFkReferencedColumns, catalog.PgTablePartitions, t))
            .ToDictionary(t => t.Name);
        var customer = tables["customer"];
        Assert.Equal("app", customer.SchemaName);
        Assert.Equal(new[] { "id", "email", "mood", "age" }, customer.Columns.Select(c => c.Name));
        Assert.False(customer.Columns.Single(c => c.Name == "email").AllowsNull);
        // customer_pkey is the name PostgreSQL gives an unnamed primary key on table customer.
        Assert.Equal("customer_pkey", customer.PrimaryKeyConstraint.Name);
        Assert.Equal("email", Assert.Single(Assert.Single(customer.UniqueConstraints).Columns).Name);
        // The server returns check expressions deparsed with outer parentheses, hence "(age >= 0)"
        // rather than the source text.
        Assert.Equal("(age >= 0)", Assert.Single(customer.CheckConstraints).Expression);
        var foreignKey = Assert.Single(tables["orders"].ForeignKeyConstraints);
        Assert.Equal("customer", foreignKey.ReferencedTable);
        Assert.Equal(ReferencedColumnChangeActionType.Cascade, foreignKey.OnDelete);

        var view = new ViewMaker().CreateView(catalog.PgClassViews.Values.Single(), catalog.ViewDependencies, catalog.PgViewAttributes);
        Assert.Equal("big_orders", view.Name);
        Assert.Contains(view.ReferencedObjects, r => r.ReferencedObject.Name == "orders" && r.ReferencedObjectType == ReferencedObjectType.Table);

        var functions = catalog.PgFunctions.Values.Select(f => new FunctionMaker().CreateFunction(f, catalog.PgFunctionArgumentTypes)).ToList();
        // Function names carry their argument list, so the lookup has to use the full signature.
        var add = functions.Single(f => f.Name == "add(a integer, b integer)");
        Assert.Equal(Volatility.Immutable, add.FunctionVolatility);
        Assert.Equal(new[] { "a", "b" }, add.Arguments.Select(a => a.Name));

        // The name filter picks this index out from the others, such as those PostgreSQL creates
        // for the PRIMARY KEY and UNIQUE constraints.
        var index = catalog.PgClassIndexes.Values.Select(i => IndexMaker.CreateIndex(i, catalog.PgClassIndexAttributes, catalog.PgOpClasses)).Single(i => i.Name == "orders_customer_idx");
        Assert.Equal("orders", index.TableName);

        // The serial column customer.id owns a sequence too, so the name filter is needed to reach
        // counter.
        var sequence = catalog.PgSequences.Values.Select(SequenceFactory.Create).Single(s => s.Name == "counter");
        Assert.Equal(5, sequence.Increment);

        var enums = catalog.PgEnumTypes.Values.Select(e => EnumMaker.Create(e, catalog.PgEnumLabels)).ToDictionary(e => e.Name);
        Assert.Equal(new[] { "sad", "ok", "happy" }, enums["mood"].Labels.Select(l => l.Name));
        Assert.Empty(enums["empty_enum"].Labels);

        var domain = DomainMaker.CreateDomain(catalog.PgDomains.Values.Single(), catalog.PgDomainCheckConstraints);
        Assert.Equal("positive", domain.Name);
        Assert.Single(domain.CheckConstraints);

        var trigger = new TriggerMaker().CreateTrigger(catalog.PgV2Triggers.Values.Single());
        Assert.Equal(TriggerWhen.BEFORE, trigger.When);
        Assert.Equal(TriggerForEach.ROW, trigger.ForEach);

        Assert.Contains(catalog.PgNamespaces.Values, n => n.NspName == "app");
        // Needs a role named postgres on the test server, the user of the default connection
        // string.
        Assert.Contains(catalog.PgRoles.Values.Select(r => new RoleFactory().CreateRole(r, catalog.PgAuthMembers)), r => r.Name == "postgres");
        Assert.NotEmpty(catalog.PgClasses);
        Assert.NotEmpty(catalog.PgAttributes);
    }

    [Fact]
    public void ADatabaseThatDoesNotExistGivesTheServersError()
    {
        var connectionString = new NpgsqlConnectionStringBuilder(PgTestDatabase.ServerConnectionString) { Database = "pgc_no_such_database" }.ConnectionString;
        using var connection = new NpgsqlConnection(connectionString);
        // 3D000 is the SQLSTATE PostgreSQL reports when the named database does not exist.
        var error = Assert.Throws<PostgresException>(() => connection.Open());
        Assert.Equal("3D000", error.SqlState);
    }
}
