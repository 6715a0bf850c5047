/*
 * Reads a SQL script from a file or standard input, splits it into statements with a small
 * scanner, and enforces statement and DROP limits, a confirmation file and the --confirm flag
 * before touching any database. A dry run stops after those local checks and reports the counts. A
 * real apply resolves the target through EnvironmentManager and refuses non-database targets and
 * read-only profiles. It then runs either the whole script text as one command inside a
 * transaction or each parsed statement separately. Every non-zero exit goes through WriteError,
 * which prints JSON or markup and returns 2 by default or 4 for policy checks.
 */
using System.Text.Json;
using Npgsql;
using GalteVel.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class ApplyCommand : AsyncCommand<ApplySettings>
{
    /// <summary>
    /// Checks run in a fixed order: limits, confirm file, dry run, --confirm, target resolution,
    /// read-only. Because of that order, a dry run never resolves the target, and no connection is
    /// opened until every local check has passed.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, ApplySettings settings)
    {
        // Computed before the try block so the catch handlers can format their errors in the same
        // mode.
        var isJson = settings.Format.Equals("json", StringComparison.OrdinalIgnoreCase);

        try
        {
            // Read the script
            string scriptContent;
            // A script argument of "-" reads the whole script from standard input instead of a
            // file.
            if (settings.Script == "-")
            {
                scriptContent = await Console.In.ReadToEndAsync();
            }
            else
            {
                if (!File.Exists(settings.Script))
                {
                    return WriteError("SCRIPT_NOT_FOUND", $"Script file not found: {settings.Script}", isJson);
                }
                scriptContent = await File.ReadAllTextAsync(settings.Script);
            }

            // Parse the script into statements for analysis
            var statements = ParseStatements(scriptContent);

            // Count DROP statements
            var dropCount = statements.Count(s =>
                s.Contains("DROP ", StringComparison.OrdinalIgnoreCase));

            // Script metrics (for informational purposes)
            if (!settings.Quiet && !isJson)
            {
                AnsiConsole.MarkupLine($"[blue]Script analysis:[/]");
                AnsiConsole.MarkupLine($"  Statements: {statements.Count}");
                AnsiConsole.MarkupLine($"  DROP statements: {dropCount}");
            }

            // Check limits (fail-fast if exceeded)
            if (settings.MaxStatements.HasValue && statements.Count > settings.MaxStatements.Value)
            {
                // Limits use strict greater-than: with MaxStatements 10, a 10-statement script
                // passes and an 11-statement one exits with 4. The DROP count is a
                // case-insensitive substring match on "DROP " per statement, and comment text
                // stays inside statements, so "-- drop table x" also counts.
                return WriteError("MAX_STATEMENTS_EXCEEDED",
                    $"Script has {statements.Count} statements, exceeds limit of {settings.MaxStatements.Value}",
                    isJson, 4);
            }

            if (settings.MaxDrops.HasValue && dropCount > settings.MaxDrops.Value)
            {
                return WriteError("MAX_DROPS_EXCEEDED",
                    $"Script has {dropCount} DROP statements, exceeds limit of {settings.MaxDrops.Value}",
                    isJson, 4);
            }

            // Check confirm file
            if (!string.IsNullOrEmpty(settings.ConfirmFile) && !File.Exists(settings.ConfirmFile))
            {
                // Only the file's existence is checked; its contents are never read. A null or
                // empty ConfirmFile skips the check.
                return WriteError("CONFIRM_FILE_MISSING", $"Confirmation file not found: {settings.ConfirmFile}", isJson, 4);
            }

            // Dry run mode
            if (settings.DryRun)
            {
                // A dry run returns 0 without reading --confirm or connecting; in quiet human mode
                // it prints nothing.
                if (isJson)
                {
                    Console.WriteLine(JsonSerializer.Serialize(new
                    {
                        success = true,
                        dryRun = true,
                        statements = statements.Count,
                        drops = dropCount
                    }, new JsonSerializerOptions { WriteIndented = true }));
                }
                else if (!settings.Quiet)
                {
                    AnsiConsole.MarkupLine("[green]Dry run: Script validated successfully[/]");
                }
                return 0;
            }

            // Confirmation required for actual apply
            if (!settings.Confirm)
            {
                return WriteError("CONFIRMATION_REQUIRED",
                    "Use --confirm flag to actually apply changes, or --dry-run to validate",
                    isJson, 4);
            }

            // Resolve target
            var envManager = new EnvironmentManager(null);
            // The same manager resolves the target string here and is reused below to look up the
            // profile's read-only flag.
            var targetResolved = DataSource.Parse(settings.Target, envManager);

            // Target must be a database
            if (targetResolved is not DatabaseSource dbSource)
            {
                // Any parsed source that is not a DatabaseSource is rejected with exit code 2.
                return WriteError("INVALID_TARGET", "Target must be a database connection", isJson);
            }

            // Check readonly
            if (dbSource.ProfileName != null)
            {
                var env = envManager.GetEnvironment(dbSource.ProfileName);
                // The read-only check applies only when the target came from a named profile. A
                // target without ProfileName skips it, and so does a profile the manager returns
                // null for.
                if (env?.ReadOnly == true)
                {
                    return WriteError("READONLY_TARGET",
                        $"Environment '{settings.Target}' is marked as readonly",
                        isJson, 4);
                }
            }

            if (!settings.Quiet && !isJson)
            {
                AnsiConsole.MarkupLine($"[yellow]Applying to:[/] {dbSource.DisplayName}");
            }

            // Apply the script
            var connectionBuilder = dbSource.GetConnectionBuilder();
            // The timeout goes on the connection string and again on each command below.
            connectionBuilder.CommandTimeout = settings.Timeout;

            await using var connection = new NpgsqlConnection(connectionBuilder.ConnectionString);
            await connection.OpenAsync();

            var applied = 0;
            var sw = System.Diagnostics.Stopwatch.StartNew();

            // In single-transaction mode the unsplit script text is sent as one command, so the
            // parsed list is used only for counting, and applied is set to its full count after
            // success.
            if (settings.SingleTransaction)
            {
                await using var transaction = await connection.BeginTransactionAsync();
                try
                {
                    await using var cmd = new NpgsqlCommand(scriptContent, connection, transaction);
                    cmd.CommandTimeout = settings.Timeout;
                    await cmd.ExecuteNonQueryAsync();
                    try { await transaction.CommitAsync(); }
                    catch (InvalidOperationException) { } // completed: the script committed its own BEGIN ... COMMIT (pgc script)
                    applied = statements.Count;
                }
                catch
                {
                    // On any failure the transaction is rolled back and the exception is rethrown
                    // to the outer handlers.
                    try { await transaction.RollbackAsync(); }
                    catch (InvalidOperationException) { } // completed by the script's own COMMIT
                    throw;
                }
            }
            else
            {
                // Execute statement by statement
                foreach (var statement in statements)
                {
                    // ParseStatements never yields blank entries, so this skips none of its
                    // output.
                    if (string.IsNullOrWhiteSpace(statement)) continue;

                    await using var cmd = new NpgsqlCommand(statement, connection);
                    cmd.CommandTimeout = settings.Timeout;
                    // Here no transaction wraps the statements, so a failure partway leaves
                    // earlier statements applied. The exception reaches the catch blocks and no
                    // applied count is reported.
                    await cmd.ExecuteNonQueryAsync();
                    applied++;

                    if (!settings.Quiet && !isJson)
                    {
                        // Doubled brackets are Spectre markup escapes; this prints, for example,
                        // "[3/10] Applied".
                        AnsiConsole.MarkupLine($"  [[{applied}/{statements.Count}]] Applied");
                    }
                }
            }

            sw.Stop();

            if (isJson)
            {
                Console.WriteLine(JsonSerializer.Serialize(new
                {
                    success = true,
                    applied,
                    durationMs = sw.ElapsedMilliseconds,
                    target = dbSource.DisplayName
                }, new JsonSerializerOptions { WriteIndented = true }));
            }
            else if (!settings.Quiet)
            {
                AnsiConsole.MarkupLine($"[green]✓ Successfully applied {applied} statements in {sw.Elapsed.TotalSeconds:F2}s[/]");
            }

            return 0;
        }
        catch (NpgsqlException ex)
        {
            // Npgsql errors map to DATABASE_ERROR and anything else to UNEXPECTED_ERROR; both exit
            // with 2.
            return WriteError("DATABASE_ERROR", ex.Message, isJson);
        }
        catch (Exception ex)
        {
            return WriteError("UNEXPECTED_ERROR", ex.Message, isJson);
        }
    }

    /// <summary>
    /// Parse SQL script into individual statements.
    /// </summary>
    internal static List<string> ParseStatements(string script)
    {
        // A single pass splits on semicolons that are outside quotes, line comments, block
        // comments and dollar-quoted bodies. Comment text is kept in the statement, and each piece
        // is trimmed, with empty pieces dropped. Example: "CREATE TABLE t(a text default 'x;y');
        // -- a;b\nSELECT 1" gives "CREATE TABLE t(a text default 'x;y')" and "-- a;b\nSELECT 1".
        var statements = new List<string>();
        var current = new System.Text.StringBuilder();
        var inString = false;
        // Holds the quote that opened the current string, so inside '...' a double quote is plain
        // text and the reverse.
        var stringChar = ' ';
        var inComment = false;
        var inBlockComment = false;
        // Non-empty while inside a dollar-quoted body; it holds the opening tag, such as "$$" or
        // "$body$", and only the identical tag closes the body.
        var dollarTag = "";

        for (int i = 0; i < script.Length; i++)
        {
            var c = script[i];
            // '\0' at the last character makes every two-character lookahead fail at the end of
            // the script.
            var next = i < script.Length - 1 ? script[i + 1] : '\0';

            // Handle dollar-quoted bodies
            if (dollarTag.Length > 0)
            {
                // Inside a dollar body, quotes, comment markers and semicolons are copied verbatim
                // until the exact tag reappears; the index then jumps past the tag. So "$fn$
                // select 1; $fn$" stays in one statement.
                if (string.CompareOrdinal(script, i, dollarTag, 0, dollarTag.Length) == 0)
                {
                    current.Append(dollarTag);
                    i += dollarTag.Length - 1;
                    dollarTag = "";
                    continue;
                }
                current.Append(c);
                continue;
            }
            // Dollar tags are recognized only outside strings and comments.
            if (!inString && !inComment && !inBlockComment && c == '$')
            {
                var tag = ReadDollarTag(script, i);
                if (tag.Length > 0)
                {
                    dollarTag = tag;
                    current.Append(tag);
                    i += tag.Length - 1;
                    continue;
                }
            }

            // Handle comments
            if (!inString && !inBlockComment && c == '-' && next == '-')
            {
                // Comment characters still fall through and are appended to the statement.
                inComment = true;
            }
            // The newline that ends a line comment is itself appended, and a ';' after it splits
            // again.
            if (inComment && c == '\n')
            {
                inComment = false;
            }
            if (!inString && !inComment && c == '/' && next == '*')
            {
                inBlockComment = true;
            }
            // The closing pair is appended and skipped together, so its '/' is not scanned again.
            if (inBlockComment && c == '*' && next == '/')
            {
                inBlockComment = false;
                current.Append(c);
                current.Append(next);
                i++;
                continue;
            }

            // Handle strings
            if (!inComment && !inBlockComment && (c == '\'' || c == '"'))
            {
                if (!inString)
                {
                    inString = true;
                    stringChar = c;
                }
                else if (c == stringChar)
                {
                    // A doubled quote, as in 'it''s', is an escaped quote: both characters are
                    // appended and the string stays open.
                    if (next == c)
                    {
                        current.Append(c);
                        current.Append(next);
                        i++;
                        continue;
                    }
                    inString = false;
                }
            }

            // Statement separator
            if (!inString && !inComment && !inBlockComment && c == ';')
            {
                // The ';' itself is not kept in the statement.
                var stmt = current.ToString().Trim();
                if (!string.IsNullOrWhiteSpace(stmt))
                {
                    statements.Add(stmt);
                }
                current.Clear();
                continue;
            }

            current.Append(c);
        }

        // Text after the last semicolon becomes the final statement; an empty or blank script
        // yields an empty list.
        var remaining = current.ToString().Trim();
        if (!string.IsNullOrWhiteSpace(remaining))
        {
            statements.Add(remaining);
        }

        return statements;
    }

    /// <summary>
    /// Returns the tag beginning at start, including both dollar signs, or "" if none. Digits are
    /// allowed only after the first name character, so "$body$" gives "$body$", "$$" gives "$$",
    /// and a positional parameter such as "$1" gives "".
    /// </summary>
    private static string ReadDollarTag(string script, int start)
    {
        // A '$' right after a letter, digit or underscore belongs to an identifier, not a tag.
        if (start > 0 && (char.IsLetterOrDigit(script[start - 1]) || script[start - 1] == '_')) return "";
        var end = start + 1;
        while (end < script.Length && (char.IsLetter(script[end]) || script[end] == '_' || (end > start + 1 && char.IsDigit(script[end])))) end++;
        // Without a closing '$' right after the name characters, no tag is returned.
        return end < script.Length && script[end] == '$' ? script.Substring(start, end - start + 1) : "";
    }

    /// <summary>
    /// Prints {success:false, error:{code,message}} as indented JSON, or one red markup line, and
    /// returns exitCode.
    /// </summary>
    private static int WriteError(string code, string message, bool isJson, int exitCode = 2)
    {
        if (isJson)
        {
            Console.WriteLine(JsonSerializer.Serialize(new
            {
                success = false,
                error = new { code, message }
            }, new JsonSerializerOptions { WriteIndented = true }));
        }
        else
        {
            // The message is escaped because database error text may contain square brackets.
            AnsiConsole.MarkupLine($"[red]Error [[{code}]]:[/] {Markup.Escape(message)}");
        }
        return exitCode;
    }
}
