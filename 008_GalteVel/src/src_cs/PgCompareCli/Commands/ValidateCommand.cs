/*
 * Checks one target, which may be a SQL script, a YAML config, a JSON snapshot or a database
 * connection, and reports what it finds. ExecuteAsync takes the kind from --type or infers it from
 * the target's suffix or prefix. It then runs the matching check, which fills a shared
 * ValidationResult with info counters, warnings and errors, and prints that result as markup or
 * camel-case JSON. The exit code is 2 when any error was recorded, 1 when --strict is set and
 * warnings exist, and 0 otherwise. An exception escaping a check becomes an error entry and is
 * printed the same way.
 */
using System.Text.Json;
using Npgsql;
using GalteVel.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;
using System.ComponentModel;

namespace GalteVel.Commands;

public class ValidateSettings : CommandSettings
{
    [CommandArgument(0, "<target>")]
    [Description("File to validate (.sql, .yaml, .json) or connection to test")]
    public required string Target { get; set; }

    [CommandOption("--type <TYPE>")]
    [Description("Force validation type: sql, config, connection, snapshot")]
    public string? Type { get; set; }

    [CommandOption("--strict")]
    [Description("Fail on warnings")]
    public bool Strict { get; set; }

    [CommandOption("-f|--format <FORMAT>")]
    [Description("Output format: human, json")]
    [DefaultValue("human")]
    public string Format { get; set; } = "human";

    [CommandOption("--timeout <SECONDS>")]
    [Description("Connection timeout in seconds")]
    [DefaultValue(30)]
    public int Timeout { get; set; } = 30;
}

public class ValidateCommand : AsyncCommand<ValidateSettings>
{
    public override async Task<int> ExecuteAsync(CommandContext context, ValidateSettings settings)
    {
        // Format is matched case-insensitively, and any value other than json falls back to human
        // output.
        var isJson = settings.Format.Equals("json", StringComparison.OrdinalIgnoreCase);
        var result = new ValidationResult { Target = settings.Target };

        try
        {
            // An explicit --type is stored as given, so result.Type keeps its original casing
            // while the switch compares the lower-case form.
            var type = settings.Type ?? InferType(settings.Target);
            result.Type = type;

            switch (type.ToLowerInvariant())
            {
                case "sql":
                    await ValidateSqlAsync(settings.Target, result);
                    break;
                case "config":
                    ValidateConfig(settings.Target, result);
                    break;
                case "connection":
                    await ValidateConnectionAsync(settings.Target, settings.Timeout, result);
                    break;
                case "snapshot":
                    ValidateSnapshot(settings.Target, result);
                    break;
                // Reached for "unknown" from InferType or for an unrecognised --type; Valid stays
                // false.
                default:
                    result.Errors.Add($"Unknown validation type: {type}");
                    break;
            }

            OutputResult(result, isJson);

            // Exit status is derived from the error and warning lists, not from Valid.
            if (result.Errors.Count > 0)
                return 2;
            if (settings.Strict && result.Warnings.Count > 0)
                return 1;

            return 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add(ex.Message);
            OutputResult(result, isJson);
            return 2;
        }
    }

    private static string InferType(string target)
    {
        if (target.EndsWith(".sql", StringComparison.OrdinalIgnoreCase)) return "sql";
        if (target.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase) || target.EndsWith(".yml", StringComparison.OrdinalIgnoreCase)) return "config";
        if (target.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) return "snapshot";
        if (target.StartsWith("postgres://", StringComparison.OrdinalIgnoreCase) || 
            target.StartsWith("postgresql://", StringComparison.OrdinalIgnoreCase) || 
            target.StartsWith("@")) return "connection";
        return "unknown";
    }

    private static async Task ValidateSqlAsync(string path, ValidationResult result)
    {
        if (!File.Exists(path))
        {
            result.Errors.Add($"File not found: {path}");
            return;
        }

        var content = await File.ReadAllTextAsync(path);
        // Splitting on newline counts a trailing newline as an extra line, so "a\nb\n" yields 3.
        // The bytes entry holds the character count of the decoded text.
        result.Info["lines"] = content.Split('\n').Length;
        result.Info["bytes"] = content.Length;

        var statementCount = CountStatements(content);
        result.Info["statements"] = statementCount;

        // Check for potentially dangerous patterns
        if (content.Contains("DROP DATABASE", StringComparison.OrdinalIgnoreCase))
            result.Warnings.Add("Script contains DROP DATABASE statement");
        if (content.Contains("TRUNCATE", StringComparison.OrdinalIgnoreCase))
            result.Warnings.Add("Script contains TRUNCATE statement");
        
        // Word boundaries keep BEGINNING or COMMITTED from matching. Only totals are compared, so
        // 2 BEGIN against 1 COMMIT and 1 ROLLBACK counts as balanced.
        var beginTrans = System.Text.RegularExpressions.Regex.Matches(content, @"\bBEGIN\b", 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;
        var commitTrans = System.Text.RegularExpressions.Regex.Matches(content, @"\bCOMMIT\b", 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;
        var rollbackTrans = System.Text.RegularExpressions.Regex.Matches(content, @"\bROLLBACK\b", 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Count;

        if (beginTrans != commitTrans + rollbackTrans)
            result.Warnings.Add($"Unbalanced transactions: {beginTrans} BEGIN, {commitTrans} COMMIT, {rollbackTrans} ROLLBACK");

        // Warnings leave the script valid; only --strict turns them into exit code 1.
        result.Valid = true;
    }

    /// <summary>
    /// Counts semicolons that fall outside quoted text. The opening quote character is remembered,
    /// so the other quote kind inside a string does not end it. "SELECT 'a;b'; SELECT 1;" gives 2,
    /// and a final statement without a semicolon is not counted.
    /// </summary>
    private static int CountStatements(string sql)
    {
        var count = 0;
        var inString = false;
        var stringChar = ' ';

        foreach (var c in sql)
        {
            if ((c == '\'' || c == '"') && !inString)
            {
                inString = true;
                stringChar = c;
            }
            else if (c == stringChar && inString)
            {
                inString = false;
            }
            else if (c == ';' && !inString)
            {
                count++;
            }
        }

        return count;
    }

    private static void ValidateConfig(string path, ValidationResult result)
    {
        if (!File.Exists(path))
        {
            result.Errors.Add($"File not found: {path}");
            return;
        }

        try
        {
            // A null from the loader is reported as a parse failure; exceptions the loader throws
            // are caught below and reported with their message.
            var config = ConfigFileLoader.Load(path);
            if (config == null)
            {
                result.Errors.Add("Failed to parse config file");
                return;
            }

            // A missing environments section counts as 0 and the file is still valid.
            result.Info["environments"] = config.Environments?.Count ?? 0;
            
            if (config.Environments != null)
            {
                foreach (var (name, env) in config.Environments)
                {
                    // Each environment without a URI adds a warning rather than an error, so the
                    // file stays valid.
                    if (string.IsNullOrEmpty(env.Uri))
                        result.Warnings.Add($"Environment '{name}' has no URI");
                }
            }

            result.Valid = true;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Config parse error: {ex.Message}");
        }
    }

    private static async Task ValidateConnectionAsync(string target, int timeout, ValidationResult result)
    {
        try
        {
            var envManager = new EnvironmentManager();
            // Parse errors are not caught in this method; they reach the catch in ExecuteAsync and
            // are recorded with their raw message.
            var source = DataSource.Parse(target, envManager);

            if (source is not DatabaseSource dbSource)
            {
                result.Errors.Add("Not a database connection");
                return;
            }

            var builder = dbSource.GetConnectionBuilder();
            // The timeout is applied twice: once as the driver's connect timeout in the connection
            // string and once as a cancellation token on OpenAsync. The version query itself runs
            // without the token.
            builder.Timeout = timeout;

            // Host and database are recorded before connecting, so they still appear in the output
            // when the connection fails.
            result.Info["host"] = builder.Host ?? "";
            result.Info["database"] = builder.Database ?? "";

            await using var connection = new NpgsqlConnection(builder.ConnectionString);
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
            
            await connection.OpenAsync(cts.Token);
            
            await using var cmd = new NpgsqlCommand("SELECT version()", connection);
            // A scalar that is not a string becomes null and is reported as "unknown".
            var version = await cmd.ExecuteScalarAsync() as string;
            
            result.Info["serverVersion"] = version ?? "unknown";
            result.Valid = true;
        }
        catch (NpgsqlException ex)
        {
            result.Errors.Add($"Connection failed: {ex.Message}");
        }
        catch (OperationCanceledException)
        {
            result.Errors.Add($"Connection timed out after {timeout} seconds");
        }
    }

    private static void ValidateSnapshot(string path, ValidationResult result)
    {
        if (!File.Exists(path))
        {
            result.Errors.Add($"File not found: {path}");
            return;
        }

        try
        {
            var json = File.ReadAllText(path);
            var doc = JsonDocument.Parse(json);
            
            // This is a character count of the text, not the encoded byte size.
            result.Info["bytes"] = json.Length;
            
            // Only the structure is inspected, so a file that lacks Catalog or the class maps is
            // still valid, just without counts.
            if (doc.RootElement.TryGetProperty("Catalog", out var catalog))
            {
                if (catalog.TryGetProperty("PgClassOrdinaryTables", out var tables))
                    result.Info["tables"] = tables.EnumerateObject().Count(p => !p.Name.StartsWith('$'));
                if (catalog.TryGetProperty("PgClassViews", out var views))
                    result.Info["views"] = views.EnumerateObject().Count(p => !p.Name.StartsWith('$'));
            }
            
            result.Valid = true;
        }
        catch (JsonException ex)
        {
            result.Errors.Add($"Invalid JSON: {ex.Message}");
        }
    }

    private static void OutputResult(ValidationResult result, bool isJson)
    {
        if (isJson)
        {
            // Property names are written in camel case (valid, target, type, errors, warnings,
            // info), while the Info dictionary keys keep their own spelling.
            var options = new JsonSerializerOptions { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            Console.WriteLine(JsonSerializer.Serialize(result, options));
        }
        else
        {
            // Human output prints the info entries, then warnings, then errors, and finally the
            // verdict taken from Valid.
            AnsiConsole.MarkupLine($"[blue]Validating:[/] {result.Target}");
            AnsiConsole.MarkupLine($"[blue]Type:[/] {result.Type}");
            
            if (result.Info.Count > 0)
            {
                AnsiConsole.MarkupLine($"[blue]Info:[/]");
                foreach (var (key, value) in result.Info)
                    AnsiConsole.MarkupLine($"  {key}: {value}");
            }

            foreach (var warning in result.Warnings)
                AnsiConsole.MarkupLine($"[yellow]Warning:[/] {warning}");
            
            foreach (var error in result.Errors)
                AnsiConsole.MarkupLine($"[red]Error:[/] {error}");

            if (result.Valid)
                AnsiConsole.MarkupLine("[green]✓ Valid[/]");
            else
                AnsiConsole.MarkupLine("[red]✗ Invalid[/]");
        }
    }

    /// <summary>
    /// A mutable accumulator passed to every check. Valid is set only when a check runs to its end,
    /// while the exit status is decided from Errors and Warnings.
    /// </summary>
    private class ValidationResult
    {
        public bool Valid { get; set; }
        public string Target { get; set; } = "";
        public string Type { get; set; } = "";
        public List<string> Errors { get; } = new();
        public List<string> Warnings { get; } = new();
        public Dictionary<string, object> Info { get; } = new();
    }
}
