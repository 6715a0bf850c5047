/*
 * Runs a SQL script against a live PostgreSQL database for an MCP client. The apply_migration tool
 * checks the server's read-only mode and its allowed environment list, and counts the parsed
 * statements to enforce optional limits. It then either returns those counts as a dry run, or runs
 * the whole script as one command inside a transaction. Targets beginning with '@' are resolved
 * through the shared EnvironmentManager, and the injected settings decide which targets may be
 * touched.
 */
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using Npgsql;
using ModelContextProtocol.Server;
using GalteVel.Commands;
using GalteVel.Infrastructure;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class ApplyMigrationTool
{
    private readonly Infrastructure.EnvironmentManager _envManager;
    private readonly McpServeSettings _settings;

    public ApplyMigrationTool(Infrastructure.EnvironmentManager envManager, McpServeSettings settings)
    {
        _envManager = envManager;
        _settings = settings;
    }

    [McpServerTool(Name = "apply_migration"), Description("Apply a SQL migration script to a database with safety checks. Use dryRun=true to validate without executing.")]
    public async Task<object> ApplyMigration(
        [Description("Target database — environment name (e.g. '@staging') or postgres:// URI")] string target,
        [Description("SQL migration script content to apply")] string sql,
        [Description("If true, validate and analyse the script without executing it. Default: false")] bool dryRun = false,
        [Description("Abort if the script has more than this many statements")] int? maxStatements = null,
        [Description("Abort if the script has more than this many DROP statements")] int? maxDrops = null,
        [Description("Command timeout in seconds. Default: 300")] int timeout = 300,
        CancellationToken cancellationToken = default)
    {
        // Read-only mode rejects every call, dry runs included, before any parsing happens.
        if (_settings.ReadOnly)
            throw new InvalidOperationException("MCP server is running in read-only mode. apply_migration is disabled.");

        EnforceAllowedEnvs(target);

        var statements = ApplyCommand.ParseStatements(sql);
        // A statement counts as a drop when "DROP " appears anywhere in it, so ALTER TABLE t DROP
        // COLUMN c counts as both an alter and a drop, while creates and alters only match at the
        // start of a statement.
        var drops = statements.Count(s => s.Contains("DROP ", StringComparison.OrdinalIgnoreCase));
        var creates = statements.Count(s => s.StartsWith("CREATE ", StringComparison.OrdinalIgnoreCase));
        var alters = statements.Count(s => s.StartsWith("ALTER ", StringComparison.OrdinalIgnoreCase));

        // Limits are inclusive: with maxStatements 10, a 10-statement script passes and an
        // 11-statement one throws; a null limit is not checked at all.
        if (maxStatements.HasValue && statements.Count > maxStatements.Value)
            throw new InvalidOperationException($"Script has {statements.Count} statements, exceeds limit of {maxStatements.Value}.");
        if (maxDrops.HasValue && drops > maxDrops.Value)
            throw new InvalidOperationException($"Script has {drops} DROP statements, exceeds limit of {maxDrops.Value}.");

        // A dry run returns before the target is parsed or connected to, so it never reaches the
        // live-database check or the environment read-only check below.
        if (dryRun)
        {
            return new
            {
                dryRun = true,
                validation = new { statements = statements.Count, creates, alters, drops }
            };
        }

        var datasource = DataSource.Parse(target, _envManager);
        if (datasource is not DatabaseSource dbSource)
            throw new InvalidOperationException("Target must be a live database connection for apply_migration.");

        // An environment flagged read-only is rejected here even when the server itself is
        // writable; if the lookup returns null, the comparison with true is false and the check
        // passes.
        if (target.StartsWith('@') && _envManager.GetEnvironment(target[1..])?.ReadOnly == true)
            throw new InvalidOperationException($"Environment '{target}' is marked as read-only.");

        var builder = dbSource.GetConnectionBuilder();
        // The timeout goes into the connection string here and is also set on the command below.
        builder.CommandTimeout = timeout;

        var sw = Stopwatch.StartNew();
        await using var connection = new NpgsqlConnection(builder.ConnectionString);
        await connection.OpenAsync(cancellationToken);
        await using var transaction = await connection.BeginTransactionAsync(cancellationToken);

        try
        {
            // The script is sent as one command rather than statement by statement, so
            // statementsExecuted in the result is the parsed count, not a per-statement tally from
            // the server.
            await using var cmd = new NpgsqlCommand(sql, connection, transaction) { CommandTimeout = timeout };
            await cmd.ExecuteNonQueryAsync(cancellationToken);
            try { await transaction.CommitAsync(cancellationToken); }
            catch (InvalidOperationException) { } // completed: the script committed its own BEGIN ... COMMIT (generate_migration)
        }
        catch
        {
            // On any failure, whatever the script ran inside the outer transaction is rolled back
            // and the original exception is rethrown to the MCP caller.
            try { await transaction.RollbackAsync(cancellationToken); }
            catch (InvalidOperationException) { } // completed by the script's own COMMIT
            throw;
        }

        sw.Stop();
        return new
        {
            applied = true,
            execution = new
            {
                statementsExecuted = statements.Count,
                durationMs = sw.ElapsedMilliseconds
            },
            target = dbSource.DisplayName
        };
    }

    private static List<string> ParseStatements(string script)
    {
        var statements = new List<string>();
        var sb = new System.Text.StringBuilder();
        var inString = false;
        char stringChar = ' ';
        var inComment = false;
        var inBlockComment = false;

        for (var i = 0; i < script.Length; i++)
        {
            var c = script[i];
            var next = i < script.Length - 1 ? script[i + 1] : '\0';

            if (!inString && !inBlockComment && c == '-' && next == '-')
                inComment = true;
            if (inComment && c == '\n')
                inComment = false;
            if (!inString && !inComment && c == '/' && next == '*')
                inBlockComment = true;
            if (inBlockComment && c == '*' && next == '/')
            {
                inBlockComment = false;
                sb.Append(c); sb.Append(next); i++;
                continue;
            }

            if (!inComment && !inBlockComment && (c == '\'' || c == '"'))
            {
                if (!inString) { inString = true; stringChar = c; }
                else if (c == stringChar) { if (next == c) { sb.Append(c); sb.Append(next); i++; continue; } inString = false; }
            }

            if (!inString && !inComment && !inBlockComment && c == ';')
            {
                var t = sb.ToString().Trim();
                if (!string.IsNullOrWhiteSpace(t)) statements.Add(t);
                sb.Clear();
            }
            else
            {
                sb.Append(c);
            }
        }

        var remaining = sb.ToString().Trim();
        if (!string.IsNullOrWhiteSpace(remaining)) statements.Add(remaining);
        return statements;
    }

    private void EnforceAllowedEnvs(string input)
    {
        if (string.IsNullOrEmpty(_settings.AllowedEnvs)) return;
        if (!input.StartsWith('@'))
            throw new InvalidOperationException("Only '@environment' targets are permitted when an allowed environment list is configured.");
        var envName = input[1..];
        var allowed = _settings.AllowedEnvs.Split(',').Select(s => s.Trim());
        if (!allowed.Contains(envName, StringComparer.OrdinalIgnoreCase))
            throw new InvalidOperationException($"Environment '{envName}' is not in the allowed list.");
    }
}
