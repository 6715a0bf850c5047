using GalteVel;
using Npgsql;
using Spectre.Console;
using Xunit;

namespace Tests;

/// <summary>
/// Run replaces the process-wide Console.Out and AnsiConsole.Console. Two pgc tests running at once
/// would capture each other's output, so this collection turns parallel runs off.
/// </summary>
[CollectionDefinition("pgc", DisableParallelization = true)]
public class PgcCollection { }

// pgc run as its start configures it: GalteVel.Program.Main for the licence check, GalteVel.Program.CreateApp() behind it.
// Each test gets its own home (~/.pgc), data folder (licence) and working directory.
[Collection("pgc")]
public sealed class CliTests : PgcHome
{
    public CliTests() : base("pgc-cli-") { }

    /// <summary>
    /// Runs one entry point with the given arguments and returns its exit code together with
    /// everything written to either console. An exception from the entry point propagates after
    /// both consoles are restored.
    /// </summary>
    internal static (int Code, string Output) Run(Func<string[], int> start, params string[] args)
    {
        // Console.Out and the Spectre console both write to this one writer, so the returned text
        // keeps the order in which lines were printed.
        var writer = new StringWriter();
        var oldOut = Console.Out;
        var oldConsole = AnsiConsole.Console;
        Console.SetOut(writer);
        // With ANSI and colour turned off, no escape codes end up in the captured text, so the
        // Contains checks can match plain words. Turning interaction off means the console is not
        // treated as interactive.
        AnsiConsole.Console = AnsiConsole.Create(new AnsiConsoleSettings
        {
            Ansi = AnsiSupport.No,
            ColorSystem = ColorSystemSupport.NoColors,
            Interactive = InteractionSupport.No,
            Out = new AnsiConsoleOutput(writer)
        });
        // A 250-column width keeps long lines and table rows from being wrapped, which would
        // otherwise split the strings the tests search for.
        AnsiConsole.Console.Profile.Width = 250;
        try
        {
            // The writer is read only after start returns, so the text includes everything printed
            // before the exit code.
            return (start(args), writer.ToString());
        }
        finally
        {
            // Restoring the consoles in finally means a throwing command does not leave later
            // tests writing into this writer.
            Console.SetOut(oldOut);
            AnsiConsole.Console = oldConsole;
        }
    }

    /// <summary>
    /// CreateApp bypasses Main, so licensed commands such as env list run here even though Main
    /// reports the licence as inactive.
    /// </summary>
    internal static (int Code, string Output) Pgc(params string[] args) => Run(a => GalteVel.Program.CreateApp().Run(a), args);

    internal static string Uri(PgTestDatabase db)
    {
        var b = new NpgsqlConnectionStringBuilder(db.ConnectionString);
        return $"postgres://{b.Username}:{b.Password}@{b.Host}:{b.Port}/{b.Database}";
    }

    [Fact]
    public void TheStartRefusesLicensedCommandsAndLicenseShowsTheInactiveLicence()
    {
        // Main refuses a licensed command when no licence is active and exits with 2.
        var (code, output) = Run(GalteVel.Program.Main, "env", "list");
        Assert.Equal(2, code);
        Assert.Contains("Licence inactive", output);

        (code, output) = Run(GalteVel.Program.Main, "license");
        // The license command itself runs without a licence and shows the machine ID.
        Assert.Equal(0, code);
        Assert.Contains("Machine ID", output);
        Assert.Contains("no licence key has been saved", output);

        (code, output) = Run(GalteVel.Program.Main, "license", "--activate", "not.a.key");
        // A key that fails signature checking gives exit 1 and writes no licence.dat into the data
        // folder.
        Assert.Equal(1, code);
        Assert.Contains("Invalid license key signature", output);
        Assert.False(File.Exists(Path.Combine(m_Dir, "data", "licence.dat")));

        // Help and version pass Main's check without any licence.
        Assert.Equal(0, Run(GalteVel.Program.Main, "--help").Code);
        Assert.Equal(0, Run(GalteVel.Program.Main, "--version").Code);
    }

    [Fact]
    public void ConfigInitWritesPgcYamlThatShowAndValidateRead()
    {
        // init writes pgc.yaml into the test directory, which is the same place where show and
        // validate later look for it.
        Assert.Equal(0, Pgc("config", "init").Code);
        Assert.True(File.Exists(Path.Combine(m_Dir, "pgc.yaml")));

        var (code, output) = Pgc("config", "show");
        Assert.Equal(0, code);
        // The generated file contains an environment named prod with a sample URI.
        Assert.Contains("@prod", output);
        Assert.Contains("postgres://prod-host/mydb", output);

        (code, output) = Pgc("validate", "pgc.yaml", "-f", "json");
        Assert.Equal(0, code);
        // Validating the YAML counts its environments, and the generated file has three.
        Assert.Contains("\"environments\": 3", output);

        (code, output) = Pgc("config", "init");
        // A second init refuses to overwrite the existing file and exits with 1.
        Assert.Equal(1, code);
        Assert.Contains("already exists", output);
    }

    [Fact]
    public void EnvAddListRemove()
    {
        // add saves the environment under .pgc in the test home, along with the readonly flag and
        // description it was given.
        Assert.Equal(0, Pgc("env", "add", "staging", "--uri", "postgres://u:p@db.example:5433/app", "--readonly", "--description", "Staging").Code);
        Assert.True(File.Exists(Path.Combine(m_Dir, ".pgc", "environments.json")));

        var (code, output) = Pgc("env", "list");
        Assert.Equal(0, code);
        Assert.Contains("@staging", output);
        // The list shows the environment's host and database as "db.example/app".
        Assert.Contains("db.example/app", output);
        Assert.Contains("readonly", output);

        (code, output) = Pgc("env", "list", "--json");
        // The JSON listing writes the flag as readOnly.
        Assert.Contains("\"readOnly\": true", output);

        // add without --uri fails. Only a non-zero code is checked here.
        Assert.NotEqual(0, Pgc("env", "add", "nouri").Code);

        Assert.Equal(0, Pgc("env", "remove", "staging", "--force").Code);
        // Once the only environment is removed, list reports that none are configured.
        Assert.Contains("No environments configured", Pgc("env", "list").Output);

        (code, output) = Pgc("env", "remove", "staging", "--force");
        // Removing a name that is no longer saved gives exit 1 and "not found".
        Assert.Equal(1, code);
        Assert.Contains("not found", output);
    }

    [Fact]
    public void HealthAndValidateConnectToTheDatabase()
    {
        using var db = new PgTestDatabase();
        // The saved environment points at a new, empty test database.
        Assert.Equal(0, Pgc("env", "add", "test", "--uri", Uri(db)).Code);

        // A saved environment is named with a leading @.
        var (code, output) = Pgc("health", "@test", "-f", "json");
        Assert.Equal(0, code);
        Assert.Contains("\"healthy\": true", output);

        (code, output) = Pgc("health", "--all-envs");
        // --all-envs checks every saved environment, and here test is the only one.
        Assert.Equal(0, code);
        Assert.Contains("All checks passed", output);

        (code, output) = Pgc("validate", "@test");
        Assert.Equal(0, code);
        // Validating a live environment connects to it and prints server details that include
        // "PostgreSQL".
        Assert.Contains("PostgreSQL", output);

        (code, output) = Pgc("health", Uri(db).Replace(db.Name, db.Name + "_missing"));
        // The same server with a database name that does not exist fails one check and exits with
        // 1.
        Assert.Equal(1, code);
        Assert.Contains("1 check(s) failed", output);

        (code, output) = Pgc("health", "@nosuchenv");
        // An unknown environment makes health exit with 1, whereas diff, report and interactive
        // exit with 2 for the same case.
        Assert.Equal(1, code);
        Assert.Contains("not found", output);
    }

    [Fact]
    public void ValidateSqlFile()
    {
        // The ';' inside a string literal must not split a statement, so the file counts as
        // exactly two statements.
        File.WriteAllText("ok.sql", "CREATE TABLE t (id int);\nINSERT INTO t VALUES (';');\n");
        var (code, output) = Pgc("validate", "ok.sql", "-f", "json");
        Assert.Equal(0, code);
        Assert.Contains("\"statements\": 2", output);

        // BEGIN without COMMIT and a TRUNCATE each raise a warning, but by default warnings still
        // give exit 0.
        File.WriteAllText("risky.sql", "BEGIN;\nTRUNCATE t;\n");
        (code, output) = Pgc("validate", "risky.sql");
        Assert.Equal(0, code);
        Assert.Contains("TRUNCATE", output);
        Assert.Contains("Unbalanced transactions", output);
        // --strict turns these warnings into exit 1.
        Assert.Equal(1, Pgc("validate", "risky.sql", "--strict").Code);

        (code, output) = Pgc("validate", "missing.sql");
        // A missing script file gives exit 2.
        Assert.Equal(2, code);
        Assert.Contains("File not found", output);
    }

    [Fact]
    public void ApplyDryRunThenConfirmAndRefusedForAReadOnlyEnv()
    {
        using var db = new PgTestDatabase();
        // The file holds four statements: two creates, one drop, and a function whose $$ body
        // contains semicolons but still counts as one statement.
        File.WriteAllText("m.sql", "CREATE TABLE a (id int PRIMARY KEY);\nCREATE TABLE b (id int);\nDROP TABLE b;\n" +
            "CREATE FUNCTION g() RETURNS int LANGUAGE plpgsql AS $$ BEGIN RETURN 1; END $$;\n");

        // A dry run reports the statement and drop counts, changes nothing and exits with 0.
        var (code, output) = Pgc("apply", Uri(db), "m.sql", "--dry-run", "-f", "json");
        Assert.Equal(0, code);
        Assert.Contains("\"statements\": 4", output);
        Assert.Contains("\"drops\": 1", output);

        (code, output) = Pgc("apply", Uri(db), "m.sql");
        // Without --confirm the apply stops with exit 4 and CONFIRMATION_REQUIRED.
        Assert.Equal(4, code);
        Assert.Contains("CONFIRMATION_REQUIRED", output);
        // The script has one DROP, so --max-drops 0 refuses it even when --confirm is given.
        Assert.Equal(4, Pgc("apply", Uri(db), "m.sql", "--confirm", "--max-drops", "0").Code);

        // The confirmed apply creates a, creates and then drops b, and creates g, so only one of
        // the two tables is left.
        Assert.Equal(0, Pgc("apply", Uri(db), "m.sql", "--confirm").Code);
        using (var connection = db.Open())
        using (var command = new NpgsqlCommand("SELECT count(*) FROM pg_tables WHERE tablename IN ('a', 'b')", connection))
            Assert.Equal(1L, command.ExecuteScalar());

        // The same database is saved again as a read-only environment called prod. The next apply
        // names it without @.
        Assert.Equal(0, Pgc("env", "add", "prod", "--uri", Uri(db), "--readonly").Code);
        (code, output) = Pgc("apply", "prod", "m.sql", "--confirm");
        // Even with --confirm, a read-only target is refused with exit 4 and READONLY_TARGET.
        Assert.Equal(4, code);
        Assert.Contains("READONLY_TARGET", output);

        (code, output) = Pgc("apply", Uri(db), "missing.sql", "--confirm");
        // A missing script file gives exit 2 with SCRIPT_NOT_FOUND, even against a live target.
        Assert.Equal(2, code);
        Assert.Contains("SCRIPT_NOT_FOUND", output);
    }

    /// <summary>
    /// This base schema holds a table with a primary key, a default and a check, plus a view on it,
    /// an enum and a SQL function.
    /// </summary>
    internal const string Schema =
        "CREATE TABLE t1 (id int PRIMARY KEY, name text NOT NULL DEFAULT 'x', CHECK (id > 0));" +
        "CREATE VIEW v1 AS SELECT id FROM t1; CREATE TYPE mood AS ENUM ('sad', 'ok');" +
        "CREATE FUNCTION f1(a int) RETURNS int LANGUAGE sql AS 'select a + 1';";

    [Fact]
    public void SnapshotThenValidateAndDocumentIt()
    {
        using var db = new PgTestDatabase(Schema);
        // -q keeps progress output out of the result. The snapshot itself is written to snap.json.
        var (code, output) = Pgc("snapshot", Uri(db), "-o", "snap.json", "-q");
        Assert.Equal(0, code);

        (code, output) = Pgc("validate", "snap.json", "-f", "json");
        Assert.Equal(0, code);
        // Validating the snapshot counts its objects: one table and one view.
        Assert.Contains("\"tables\": 1", output);
        Assert.Contains("\"views\": 1", output);

        (code, output) = Pgc("docs", "generate", "snap.json", "--include-ddl", "-q");
        Assert.Equal(0, code);
        // The docs show the column default in the form PostgreSQL stores it ('x'::text), the check
        // constraint under its generated name, and the enum values in order.
        Assert.Contains("### public.t1", output);
        Assert.Contains("| name | text | no | 'x'::text |", output);
        Assert.Contains("CONSTRAINT t1_id_check CHECK (id > 0)", output);
        Assert.Contains("| public.mood | sad, ok |", output);

        // docs generate also reads a live database directly, and here writes HTML to a file with
        // the given title.
        Assert.Equal(0, Pgc("docs", "generate", Uri(db), "-f", "html", "-o", "docs.html", "--title", "Shop", "-q").Code);
        var html = File.ReadAllText("docs.html");
        Assert.Contains("<title>Shop</title>", html);
        Assert.Contains("<h3>public.v1</h3>", html);

        File.WriteAllText("schema.sql", Schema);
        (code, output) = Pgc("snapshot", "schema.sql");
        // A .sql file cannot be snapshotted, because snapshot needs a database connection. It
        // exits with 2.
        Assert.Equal(2, code);
        Assert.Contains("requires a database connection", output);

        (code, output) = Pgc("docs", "generate", "nosuchsource");
        Assert.Equal(2, code);
        // A source that is not a file, URI or @environment gives exit 2.
        Assert.Contains("Cannot determine data source type", output);
    }

    // Schema with a column, a view column, a function body and a table more.
    internal const string Changed =
        "CREATE TABLE t1 (id int PRIMARY KEY, name text NOT NULL DEFAULT 'x', extra int, CHECK (id > 0));" +
        "CREATE VIEW v1 AS SELECT id, name FROM t1; CREATE TYPE mood AS ENUM ('sad', 'ok');" +
        "CREATE FUNCTION f1(a int) RETURNS int LANGUAGE sql AS 'select a + 2'; CREATE TABLE t2 (a int);";

    [Fact]
    public void DiffInEachFormatWithItsExitCodes()
    {
        // x is the source with the changed schema and y is the target with the base one. Against
        // y, t2 is new and t1, v1 and f1 are modified.
        using var x = new PgTestDatabase(Changed);
        using var y = new PgTestDatabase(Schema);
        // Each format is paired with one substring it should print. For example, quiet prints the
        // summary "1 new, 3 modified, 0 dropped".
        var expected = new Dictionary<string, string>
        {
            ["human"] = "public.t2", ["json"] = "\"modified\": 3", ["sql"] = "CREATE TABLE public.t2",
            ["markdown"] = "| `public.t2` | ✚ New |", ["github"] = "::notice title=Schema Change::✚ NEW Table: public.t2",
            ["junit"] = "Object 'public.t2' exists in source but not in target", ["quiet"] = "1 new, 3 modified, 0 dropped"
        };
        foreach (var (format, text) in expected)
        {
            var (code, output) = Pgc("diff", Uri(x), Uri(y), "-f", format, "--no-progress");
            // Finding differences gives exit 1 in every output format.
            Assert.Equal(1, code);
            Assert.Contains(text, output);
        }

        // With -o the diff goes to a file instead of the console, and the exit code is still 1.
        Assert.Equal(1, Pgc("diff", Uri(x), Uri(y), "-o", "diff.txt").Code);
        Assert.Contains("public.t2", File.ReadAllText("diff.txt"));
        // Comparing a database with itself gives exit 0.
        Assert.Equal(0, Pgc("compare", Uri(y), Uri(y), "-f", "quiet").Code);
        // An unknown environment as the target gives exit 2.
        Assert.Equal(2, Pgc("diff", Uri(x), "@nosuchenv").Code);
    }

    [Fact]
    public void ScriptBothWaysThenApplyItAndDiffIdentical()
    {
        // x also has a cast from the enum to integer, so the script must create that cast as well.
        using var x = new PgTestDatabase(Changed + "CREATE CAST (mood AS integer) WITH INOUT;");
        using var y = new PgTestDatabase(Schema);
        // to-source scripts the change the other way, making x like y, so t2 and the extra column
        // are dropped. --no-transaction leaves out BEGIN.
        var (code, output) = Pgc("script", Uri(x), Uri(y), "--direction", "to-source", "--no-transaction", "-q");
        Assert.Equal(1, code);
        Assert.Contains("DROP TABLE public.t2;", output);
        Assert.Contains("DROP COLUMN extra;", output);
        Assert.DoesNotContain("BEGIN", output);

        File.WriteAllText("pre.sql", "SET lock_timeout = '5s';");
        // The pre-script is given as a file path and the post-script as inline SQL. The regex
        // checks their places: pre-script, then the transaction with the changes, then the
        // post-script.
        Assert.Equal(1, Pgc("script", Uri(x), Uri(y), "--pre-script", "pre.sql", "--post-script", "ANALYZE;", "-q", "-o", "m.sql").Code);
        var script = File.ReadAllText("m.sql");
        Assert.Matches(@"(?s)SET lock_timeout.*BEGIN TRANSACTION;.*CREATE TABLE public\.t2.*COMMIT TRANSACTION;.*ANALYZE;", script);
        // The script writes the cast's target type as int4, with spaces inside the parentheses.
        Assert.Contains("CREATE CAST ( mood AS int4 ) WITH INOUT;", script);

        // A dry run changes nothing, so the following diff still finds differences.
        Assert.Equal(0, Pgc("apply", Uri(y), "m.sql", "--dry-run").Code);
        Assert.Equal(1, Pgc("diff", Uri(x), Uri(y), "-f", "quiet").Code);
        (code, output) = Pgc("apply", Uri(y), "m.sql", "--confirm");
        Assert.Equal(0, code);
        Assert.Contains("Successfully applied", output);
        // After the confirmed apply, y matches x and the quiet diff exits with 0.
        Assert.Equal(0, Pgc("diff", Uri(x), Uri(y), "-f", "quiet").Code);

        (code, output) = Pgc("script", Uri(x), Uri(y), "-q");
        // When there are no differences, script exits with 0 and prints that nothing changed.
        Assert.Equal(0, code);
        Assert.Contains("No changes detected", output);

        // A materialized view of another query and owner is rebuilt with its owner, or with none under --ignore owner.
        x.Execute("CREATE MATERIALIZED VIEW mv AS SELECT 1 AS a; ALTER MATERIALIZED VIEW mv OWNER TO pg_monitor;");
        y.Execute("CREATE MATERIALIZED VIEW mv AS SELECT 2 AS a;");
        (code, output) = Pgc("script", Uri(x), Uri(y), "--ignore", "owner", "-q");
        Assert.Contains("CREATE MATERIALIZED VIEW public.mv", output);
        // Under --ignore owner the rebuilt view carries no OWNER statement.
        Assert.DoesNotContain("pg_monitor", output);
        // Without --ignore the script sets the owner to pg_monitor, so once it is applied the
        // diff, which now compares owners, finds y identical.
        Assert.Equal(1, Pgc("script", Uri(x), Uri(y), "-q", "-o", "mv.sql").Code);
        Assert.Equal(0, Pgc("apply", Uri(y), "mv.sql", "--confirm").Code);
        Assert.Equal(0, Pgc("diff", Uri(x), Uri(y), "-f", "quiet").Code);
        // A target snapshot file that does not exist gives exit 2.
        Assert.Equal(2, Pgc("script", Uri(x), "nosuch.json", "-q").Code);
    }

    [Fact]
    public void SnapshotDiffsIdenticalWithItsDatabaseAndMakesAScriptsFolder()
    {
        using var db = new PgTestDatabase(Schema);
        Assert.Equal(0, Pgc("snapshot", Uri(db), "-o", "snap.json", "-q").Code);
        // A fresh snapshot diffs as identical with its own database.
        Assert.Equal(0, Pgc("diff", "snap.json", Uri(db), "-f", "quiet").Code);

        // t9 is added after the snapshot. With the snapshot as source, t9 exists only in the
        // target and is counted as dropped.
        db.Execute("CREATE TABLE t9 (a int)");
        var (code, output) = Pgc("diff", "snap.json", Uri(db), "-f", "quiet");
        Assert.Equal(1, code);
        Assert.Contains("0 new, 0 modified, 1 dropped", output);

        // The scripts folder puts each object under a directory named after the database, then
        // under schemas, the schema name, the object kind and the object name.
        Assert.Equal(0, Pgc("scripts-folder", "snap.json", "-o", "sf", "-q").Code);
        Assert.Contains("CREATE TABLE public.t1", File.ReadAllText(Path.Combine("sf", db.Name, "schemas", "public", "tables", "t1.sql")));
        // Built from the live database, the folder includes t9, which the snapshot does not have.
        Assert.Equal(0, Pgc("scripts-folder", Uri(db), "-o", "live", "-q").Code);
        Assert.True(File.Exists(Path.Combine("live", db.Name, "schemas", "public", "tables", "t9.sql")));

        File.WriteAllText("schema.sql", Schema);
        (code, output) = Pgc("scripts-folder", "schema.sql", "-o", "sf");
        // A .sql source is refused with exit 2.
        Assert.Equal(2, code);
        Assert.Contains("requires a live database connection or a .json snapshot", output);
    }

    [Fact]
    public void ReportInHtmlMarkdownAndJson()
    {
        using var x = new PgTestDatabase(Changed);
        using var y = new PgTestDatabase(Schema);
        // Without -o the report goes to report.html. The heading counts two tables, t1 as modified
        // and t2 as new.
        Assert.Equal(1, Pgc("report", Uri(x), Uri(y), "-q").Code);
        Assert.Contains("<h3>Table (2)</h3>", File.ReadAllText("report.html"));
        Assert.Equal(1, Pgc("report", Uri(x), Uri(y), "-f", "markdown", "-o", "r.md", "--title", "Rel 1", "--include-script", "-q").Code);
        // The Markdown report starts with the given title and, with --include-script, ends with
        // the change script.
        Assert.Matches(@"(?s)^# Rel 1.*\| public \| `t2` \|.*CREATE TABLE public\.t2", File.ReadAllText("r.md"));
        Assert.Equal(1, Pgc("report", Uri(x), Uri(y), "-f", "json", "-o", "r.json", "-q").Code);
        // In the JSON report, t2 appears with diffType Added.
        Assert.Contains("\"diffType\": \"Added\"", File.ReadAllText("r.json"));

        var (code, output) = Pgc("report", Uri(x), "@nosuchenv");
        // An unknown environment gives exit 2 with "not found".
        Assert.Equal(2, code);
        Assert.Contains("not found", output);
    }

    [Fact]
    public void WatchReportsAChangeMadeWhileItWatches()
    {
        // The database is not in a using block, because it must be disposed halfway through the
        // test to stop the watch. The finally disposes it again in case an assert fails first.
        var db = new PgTestDatabase(Schema + "CREATE FUNCTION tf() RETURNS trigger LANGUAGE plpgsql AS 'BEGIN RETURN NEW; END';" +
            "CREATE TRIGGER tr BEFORE INSERT ON t1 FOR EACH ROW EXECUTE FUNCTION tf();");
        try
        {
            Assert.Equal(0, Pgc("snapshot", Uri(db), "-o", "base.json", "-q").Code);
            // watch runs on another task with a 1 interval against the base snapshot. On a change
            // it runs the shell command touch, which creates the file "changed" in the test
            // directory.
            var watch = Task.Run(() => Pgc("watch", Uri(db), "base.json", "-i", "1", "-f", "sql", "--on-change", "touch changed"));
            // One new table and one removed trigger give the "1 new, 0 modified, 1 dropped" the
            // output is checked for.
            db.Execute("CREATE TABLE t9 (a int); DROP TRIGGER tr ON t1;");
            // The loop waits up to 300 polls of 100 ms, about 30 seconds, for the on-change
            // command to create the marker file.
            for (var i = 0; i < 300 && !File.Exists("changed"); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists("changed"));

            db.Dispose(); // the next reload fails: watch ends with 2
            // Result blocks until the watch task ends, which happens after the reload fails.
            var (code, output) = watch.Result;
            Assert.Equal(2, code);
            Assert.Contains("1 new, 0 modified, 1 dropped", output);
            // In sql format, the removed trigger is scripted as a DROP TRIGGER IF EXISTS on its
            // table.
            Assert.Contains("DROP TRIGGER IF EXISTS tr ON public.t1;", output);
        }
        finally
        {
            db.Dispose();
        }

        // watch with a snapshot alone is refused, because it needs a database connection. It exits
        // with 2.
        var (badCode, badOutput) = Pgc("watch", "base.json");
        Assert.Equal(2, badCode);
        Assert.Contains("requires a database connection", badOutput);
    }

    [Fact]
    public void InteractiveRefusesAnEnvThatDoesNotExist()
    {
        // Its key loop needs a terminal (Console.ReadKey): tried by hand under tmux.
        var (code, output) = Pgc("interactive", "@nosuchenv", "@other");
        // The first environment does not exist, so the command exits with 2 and names it in the
        // message.
        Assert.Equal(2, code);
        Assert.Contains("Environment 'nosuchenv' not found", output);
    }
}
