/*
 * Checks the SQL-text side of schema loading against a live database. A database built from
 * SampleSchema plus ExtraSchema is dumped with pg_dump, the dump is parsed, and each parsed object
 * is compared as JSON, leaf by leaf, with the object the makers build from the catalog. Properties
 * and AssertSame reduce both models to comparable JSON and collect every mismatch, so one failure
 * reports them all. Other tests load a folder of hand-written files, diff a dump file against the
 * live database through the comparison service, and check that a missing file is refused.
 */
using System.Diagnostics;
using Catalogs;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using GalteVel.Infrastructure;
using GalteVel.Output;
using GalteVel.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using PostgreSQLParser;
using Xunit;

namespace Tests;

public class SqlSchemaTests
{
    /// <summary>
    /// Adds the less common shapes on top of SampleSchema, whose app.customer, app.orders and
    /// app.touch it uses. These include a composite type and a column of that type, identity,
    /// typmods, arrays, a MATCH FULL deferrable key, comments, a partial expression index, a
    /// materialised view, defaults, SETOF, INOUT, a trigger with WHEN, and a collated column in
    /// public.
    /// </summary>
    private const string ExtraSchema = @"
CREATE TYPE app.address AS (street varchar(80), zip integer);
CREATE TABLE app.event (
    id bigint GENERATED ALWAYS AS IDENTITY PRIMARY KEY,
    title character varying(50) NOT NULL,
    at timestamp(3) without time zone DEFAULT now(),
    tags text[],
    flag boolean DEFAULT false NOT NULL,
    home app.address,
    customer_id integer,
    CONSTRAINT event_title_check CHECK (length(title) > 2 AND id > 0),
    CONSTRAINT event_customer_fk FOREIGN KEY (customer_id) REFERENCES app.customer(id) MATCH FULL ON UPDATE SET NULL DEFERRABLE INITIALLY DEFERRED
);
COMMENT ON TABLE app.event IS 'things that happen';
COMMENT ON COLUMN app.event.title IS 'the title';
CREATE UNIQUE INDEX event_lower_title ON app.event (lower(title) DESC, at) WHERE flag;
CREATE VIEW app.customer_names AS SELECT c.id, upper(c.email) AS email_upper FROM app.customer c JOIN app.orders o ON o.customer_id = c.id;
CREATE MATERIALIZED VIEW app.order_totals AS SELECT customer_id, sum(amount) AS total FROM app.orders GROUP BY customer_id;
CREATE FUNCTION app.greet(who text DEFAULT 'you', times integer DEFAULT 1) RETURNS SETOF text LANGUAGE sql STABLE STRICT AS $$ SELECT 'hi ' || who $$;
CREATE PROCEDURE app.reset(INOUT n integer) LANGUAGE plpgsql AS $$BEGIN n := 0; END$$;
CREATE TRIGGER event_touch AFTER UPDATE ON app.event FOR EACH ROW WHEN (OLD.title IS DISTINCT FROM NEW.title) EXECUTE FUNCTION app.touch();
CREATE TABLE public.note (id serial PRIMARY KEY, body text COLLATE ""C"");
";

    private static string PgDump(PgTestDatabase database)
    {
        // Reuses the host, port and user of the test server. The password goes through PGPASSWORD
        // because pg_dump has no argument for it.
        var server = new NpgsqlConnectionStringBuilder(PgTestDatabase.ServerConnectionString);
        var start = new ProcessStartInfo("pg_dump") { RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each value as one argument, so nothing needs quoting.
        foreach (var argument in new[] { "--schema-only", "-h", server.Host, "-p", server.Port.ToString(), "-U", server.Username, database.Name })
        {
            start.ArgumentList.Add(argument);
        }
        start.Environment["PGPASSWORD"] = server.Password;
        using var process = Process.Start(start);
        // Standard output is read to its end before waiting, so pg_dump never blocks on a full
        // pipe while the test waits for it to exit.
        string dump = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // On failure, pg_dump's error output becomes the assertion message.
        Assert.True(process.ExitCode == 0, process.StandardError.ReadToEnd());
        return dump;
    }

    // Every property but Oid (the file has no oids), as JSON.
    private static JToken Properties(object model)
    {
        // Ignoring reference loops lets models that point back to their owners serialise; the
        // looping reference is left out of the JSON.
        var token = JToken.FromObject(model, JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        // (this server gives every column an attoption pg_attver, which pg_dump leaves out)
        foreach (var property in token.SelectTokens("$..Oid").Concat(token.SelectTokens("$..AttributeOptions")).ToList())
        {
            // Removing the parent JProperty drops both the name and the value. The ToList above
            // keeps the token tree from changing while it is being enumerated.
            property.Parent.Remove();
        }
        foreach (var referenced in token.SelectTokens("$..ReferencedObjects").OfType<JArray>().ToList())
        {
            // Sorted by text so the catalog's order and the file's order compare equal: ["b","a"]
            // and ["a","b"] both become ["a","b"].
            referenced.Replace(new JArray(referenced.OrderBy(r => r.ToString())));
        }
        return token;
    }

    private static void AssertSame<T>(IEnumerable<T> live, IEnumerable<T> parsed, Func<T, string> key, List<string> differences)
    {
        // Throws if two parsed objects share a key. The check runs one way only: parsed objects
        // with no live counterpart, and properties only the parsed one has, are not reported.
        var parsedByKey = parsed.ToDictionary(key);
        foreach (var liveObject in live)
        {
            if (!parsedByKey.TryGetValue(key(liveObject), out var parsedObject))
            {
                differences.Add($"missing {typeof(T).Name} {key(liveObject)}");
                continue;
            }
            var a = Properties(liveObject);
            var b = Properties(parsedObject);
            // Leaves are tokens without children: primitives, plus empty arrays and objects. Each
            // is looked up in the parsed JSON by its path, so a value at the same path in a
            // different position in an array counts as a difference.
            foreach (var leaf in a.SelectTokens("$..*").Where(t => !t.HasValues))
            {
                var other = b.SelectToken(leaf.Path);
                if (other == null || !JToken.DeepEquals(leaf, other))
                {
                    // A path missing from the parsed side prints as an empty parsed value.
                    differences.Add($"{typeof(T).Name} {key(liveObject)} {leaf.Path}: live {leaf.ToString(Formatting.None)}, parsed {other?.ToString(Formatting.None)}");
                }
            }
        }
    }

    [Fact]
    public void APgDumpParsesIntoTheObjectsTheMakersReadFromTheDatabase()
    {
        using var database = new PgTestDatabase(ModelTests.SampleSchema + ExtraSchema);
        var catalog = ModelTests.ReadCatalog(database);
        var schema = new SqlSchemaLoader().LoadFromString(PgDump(database));
        var differences = new List<string>();

        // Tables are keyed by schema and name because public.note sits beside the app tables;
        // every other kind is keyed by name alone.
        AssertSame(catalog.PgClassOrdinaryTables.Values.Select(t => new TableMaker().CreateTable(catalog.PgInheritances, catalog.PgOrdinaryTableAttributes,
            catalog.PgCheckConstraints, catalog.PgUniqueConstraints, catalog.PgFkConstraints, catalog.PgFkReferencedColumns, catalog.PgTablePartitions, t)),
            schema.Tables, t => t.SchemaName + "." + t.Name, differences);
        AssertSame(catalog.PgClassViews.Values.Select(v => new ViewMaker().CreateView(v, catalog.ViewDependencies, catalog.PgViewAttributes)),
            schema.Views, v => v.Name, differences);
        AssertSame(catalog.PgClassMaterializedViews.Values.Select(v => new MaterializedViewMaker().Create(v, catalog.ViewDependencies)),
            schema.MaterializedViews, v => v.Name, differences);
        AssertSame(catalog.PgFunctions.Values.Select(f => new FunctionMaker().CreateFunction(f, catalog.PgFunctionArgumentTypes)),
            schema.Functions, f => f.Name, differences);
        AssertSame(catalog.PgClassIndexes.Values.Select(i => IndexMaker.CreateIndex(i, catalog.PgClassIndexAttributes, catalog.PgOpClasses)),
            schema.Indexes, i => i.Name, differences);
        AssertSame(catalog.PgSequences.Values.Select(SequenceFactory.Create), schema.Sequences, s => s.Name, differences);
        AssertSame(catalog.PgEnumTypes.Values.Select(e => EnumMaker.Create(e, catalog.PgEnumLabels)), schema.Enums, e => e.Name, differences);
        AssertSame(catalog.PgDomains.Values.Select(d => DomainMaker.CreateDomain(d, catalog.PgDomainCheckConstraints)), schema.Domains, d => d.Name, differences);
        AssertSame(catalog.PgClassCompositeTypes.Values.Select(c => new CompositeTypeMaker().CreateCompositeType(c, catalog.PgCompositeTypeAttributes)),
            schema.CompositeTypes, c => c.Name, differences);
        AssertSame(catalog.PgV2Triggers.Values.Select(t => new TriggerMaker().CreateTrigger(t)), schema.Triggers, t => t.Name, differences);
        // Only app is compared; the other schemas come from the server, not from the test SQL.
        AssertSame(catalog.PgNamespaces.Values.Where(n => n.NspName == "app").Select(n => new SchemaFactory().CreateSchema(n)), schema.Schemas, s => s.Name, differences);

        // Every difference is listed in one failure message.
        Assert.True(differences.Count == 0, string.Join("\n", differences));
    }

    [Fact]
    public void AFolderOfHandWrittenFilesReadsInlineAndAddedConstraintsAndSkipsUnknownStatements()
    {
        // A fresh temporary folder per run; the finally block deletes it with its files.
        var folder = Directory.CreateTempSubdirectory("pgc_sql_").FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, "1_tables.sql"), @"
CREATE TABLE parent (id serial PRIMARY KEY, code varchar(10) NOT NULL DEFAULT 'x');
GRANT SELECT ON parent TO PUBLIC;
CREATE POLICY p ON parent USING (true);
CREATE TABLE child (id integer, parent_id integer REFERENCES parent ON DELETE SET NULL, note text CHECK (note <> ''));");
            // Alters child from the first file, adding two constraints in one statement, so these
            // must be merged into the table read earlier.
            File.WriteAllText(Path.Combine(folder, "2_constraints.sql"), @"
ALTER TABLE ONLY public.child ADD CONSTRAINT child_pkey PRIMARY KEY (id), ADD CONSTRAINT child_note_key UNIQUE (note);");

            var schema = new SqlSchemaLoader().LoadFromFolder(folder);

            var parent = schema.Tables.Single(t => t.Name == "parent");
            // Unqualified names land in public.
            Assert.Equal("public", parent.SchemaName);
            // serial stays the data type and is flagged, and the PRIMARY KEY makes the column NOT
            // NULL.
            Assert.Equal(("serial", true, false), (parent.Columns[0].DataType, parent.Columns[0].IsSerial, parent.Columns[0].AllowsNull));
            Assert.Equal(("character varying", 10, "'x'"), (parent.Columns[1].DataType, parent.Columns[1].MaxLength, parent.Columns[1].Default));
            // No separate sequence object is made for the serial column.
            Assert.DoesNotContain(schema.Sequences, s => s.Name == "parent_id_seq");
            var child = schema.Tables.Single(t => t.Name == "child");
            var foreignKey = Assert.Single(child.ForeignKeyConstraints);
            // REFERENCES parent without a column list resolves to parent's primary key column, id.
            Assert.Equal(("parent", "id", ReferencedColumnChangeActionType.SetNull), (foreignKey.ReferencedTable, foreignKey.ReferencedColumns.Single().Name, foreignKey.OnDelete));
            // The check expression is kept in its parenthesised form.
            Assert.Equal("(note <> '')", Assert.Single(child.CheckConstraints).Expression);
            Assert.Equal("id", child.PrimaryKeyConstraint.Columns.Single().Name);
            Assert.Equal("child_note_key", Assert.Single(child.UniqueConstraints).Name);
            // GRANT and CREATE POLICY are skipped without failing the load, and leave no policy
            // behind.
            Assert.Empty(schema.Policies);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    // pgc diff schema.sql postgres://...: both sources through SchemaLoader, compared by ComparisonService with diff's default ignores.
    private static async Task<List<ObjectDiff>> Diff(string file, LoadedSchema y)
    {
        var x = await new SchemaLoader().LoadAsync(DataSource.Parse(file));
        var errors = new List<string>();
        // With these ignores, owners, tablespaces, privileges, column order, whitespace and
        // comments cannot cause differences, which is what lets the schema comment in the test
        // come out identical.
        var options = new GalteVel.ComparisonOptions { IgnoreOwner = true, IgnoreTablespace = true, IgnorePrivileges = true,
            IgnoreColumnOrder = true, IgnoreWhitespace = true, IgnoreComments = true };
        // Progress collects only the error messages, which must stay empty.
        var summary = new ComparisonService().Compare(x, y, options, new Progress(errors));
        Assert.Empty(errors);
        // pg_dump --schema-only writes no roles
        return summary.Differences.Where(d => d.ObjectType != "Role").ToList();
    }

    private class Progress(List<string> errors) : IProgress<string>
    {
        /// <summary>
        /// Messages that do not start with "Error" are dropped.
        /// </summary>
        public void Report(string value) { if (value.StartsWith("Error")) errors.Add(value); }
    }

    [Fact]
    public async Task APgDumpFileComparesIdenticalWithItsDatabaseAndAChangedColumnMakesItsTableDifferent()
    {
        // Adds a schema comment and a function with VARIADIC and OUT arguments on top of the
        // shared schema.
        using var database = new PgTestDatabase(ModelTests.SampleSchema + ExtraSchema + @"COMMENT ON SCHEMA app IS 'the app';
CREATE FUNCTION app.first_of(VARIADIC xs integer[], OUT n integer) LANGUAGE sql AS 'SELECT xs[1]';");
        // Named after the test database so runs do not share a file; the finally block deletes it.
        var file = Path.Combine(Path.GetTempPath(), database.Name + ".sql");
        try
        {
            var dump = PgDump(database);
            File.WriteAllText(file, dump);
            var live = await new SchemaLoader().LoadAsync(DataSource.Parse(CliTests.Uri(database)));
            var differences = await Diff(file, live);
            // Makes sure the function and the public schema were really compared, so the identity
            // check below covers them.
            Assert.Contains(differences, d => d.ObjectType == "Function" && d.ObjectName.StartsWith("first_of"));
            Assert.Contains(differences, d => d.ObjectType == "Schema" && d.ObjectName == "public");
            // A null PropertyDiffs is treated as empty so the message can always be built.
            Assert.All(differences, d => Assert.True(d.DiffType == DiffType.Identical, $"{d.ObjectType} {d.Schema}.{d.ObjectName}: {d.DiffType} "
                + string.Join(", ", (d.PropertyDiffs ?? new()).Select(p => $"{p.PropertyName} {p.SourceValue} | {p.TargetValue}"))));

            // Confirms the text to replace is in the dump; without it the second diff would
            // compare an unchanged file.
            Assert.Contains("amount numeric(10,2)", dump);
            File.WriteAllText(file, dump.Replace("amount numeric(10,2)", "amount numeric(12,2)"));
            // Exactly one object may differ: widening the column from numeric(10,2) to
            // numeric(12,2) has to show up as orders being Modified and nothing else.
            var changed = Assert.Single(await Diff(file, live), d => d.DiffType != DiffType.Identical);
            Assert.Equal(("Table", "orders", DiffType.Modified), (changed.ObjectType, changed.ObjectName, changed.DiffType));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void AFileThatDoesNotExistIsRefusedAsASource()
    {
        var path = Path.Combine(Path.GetTempPath(), "pgc_no_such_schema.sql");
        // Parse itself checks that the file exists, before any loading starts.
        var error = Assert.Throws<FileNotFoundException>(() => DataSource.Parse(path));
        Assert.Equal($"SQL file not found: {path}", error.Message);
    }
}
