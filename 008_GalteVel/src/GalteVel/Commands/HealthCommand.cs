/*
 * Runs health checks and reports them as a table or as camel-cased JSON. A "cli" entry holding the
 * assembly version and runtime is always recorded first. Then either the single target or, when no
 * target is given and --all-envs is set, each configured environment is probed by opening a
 * connection and running SELECT 1. Each probe turns its own failures into an unhealthy result, so
 * later probes still run. The command exits 0 when all results are healthy, 1 otherwise, and 2 if
 * an exception escapes the probes.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using Npgsql;
using GalteVel.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class HealthSettings : CommandSettings
{
    [CommandArgument(0, "[target]")]
    [Description("Database to check: postgres://... URI or @environment (optional)")]
    public string? Target { get; set; }

    [CommandOption("--all-envs")]
    [Description("Check all configured environments")]
    public bool AllEnvironments { get; set; }

    [CommandOption("--timeout <SECONDS>")]
    [Description("Connection timeout in seconds")]
    [DefaultValue(10)]
    public int Timeout { get; set; } = 10;

    [CommandOption("-f|--format <FORMAT>")]
    [Description("Output format: human, json")]
    [DefaultValue("human")]
    public string Format { get; set; } = "human";
}

public class HealthCommand : AsyncCommand<HealthSettings>
{
    public override async Task<int> ExecuteAsync(CommandContext context, HealthSettings settings)
    {
        // This is computed outside the try so the catch block can still answer in the requested
        // format. Any value other than "json" gives human output.
        var isJson = settings.Format.Equals("json", StringComparison.OrdinalIgnoreCase);
        var results = new List<HealthCheckResult>();

        try
        {
            var envManager = new EnvironmentManager(null);

            // Always check the CLI itself first
            var cliResult = new HealthCheckResult
            {
                Name = "cli",
                Type = "cli",
                Healthy = true,
            };
            // A null assembly version is reported as "unknown".
            cliResult.Info["version"] = typeof(HealthCommand).Assembly.GetName().Version?.ToString() ?? "unknown";
            cliResult.Info["runtime"] = RuntimeInformation.FrameworkDescription;
            results.Add(cliResult);

            // Check specific target if provided
            if (!string.IsNullOrEmpty(settings.Target))
            {
                var result = await CheckConnectionAsync(settings.Target, settings.Target, settings.Timeout, envManager);
                results.Add(result);
            }
            else if (settings.AllEnvironments)
            {
                // Check all environments
                var environments = envManager.GetAllEnvironments();
                foreach (var env in environments)
                {
                    // Probes are awaited one after another. Three unreachable environments with
                    // the default 10 s timeout can therefore take around 30 s in total.
                    var result = await CheckConnectionAsync(env.Name, env.Uri, settings.Timeout, envManager);
                    results.Add(result);
                }
            }

            if (isJson)
            {
                Console.WriteLine(JsonSerializer.Serialize(new
                {
                    healthy = results.All(r => r.Healthy),
                    timestamp = DateTime.UtcNow.ToString("o"),
                    checks = results,
                }, new JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                }));
            }
            else
            {
                WriteHumanResults(results);
            }

            return results.All(r => r.Healthy) ? 0 : 1;
        }
        catch (Exception ex)
        {
            if (isJson)
            {
                // The anonymous property names are already lowercase, so this output needs no
                // naming policy.
                Console.WriteLine(JsonSerializer.Serialize(new { healthy = false, error = ex.Message }, new JsonSerializerOptions { WriteIndented = true }));
            }
            else
            {
                AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
            }

            return 2;
        }
    }

    /// <summary>
    /// For a single target, name and target are both the raw argument. For environments, name is
    /// the environment name and target is its URI.
    /// </summary>
    private static async Task<HealthCheckResult> CheckConnectionAsync(
        string name, string target, int timeout, EnvironmentManager envManager)
    {
        var result = new HealthCheckResult { Name = name, Type = "database" };

        try
        {
            var source = DataSource.Parse(target, envManager);
            // A parsed source that is not a DatabaseSource is reported unhealthy without any
            // connection attempt.
            if (source is not DatabaseSource ds)
            {
                result.Error = "Not a database connection";
                return result;
            }

            var builder = ds.GetConnectionBuilder();
            // Timeout is Npgsql's connection timeout in seconds. The token below separately bounds
            // the open and the query, both counted against one timeout window.
            builder.Timeout = timeout;

            // Host and database are recorded before connecting, so a failed check still shows
            // which server was tried.
            result.Info["host"] = builder.Host ?? "unknown";
            result.Info["database"] = builder.Database ?? "unknown";

            // The elapsed time covers both the open and SELECT 1, and it is recorded only when
            // both succeed.
            var stopwatch = Stopwatch.StartNew();
            await using var connection = new NpgsqlConnection(builder.ConnectionString);

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
            await connection.OpenAsync(cts.Token);

            await using var cmd = new NpgsqlCommand("SELECT 1", connection);
            await cmd.ExecuteScalarAsync(cts.Token);

            stopwatch.Stop();
            result.Healthy = true;
            result.Info["responseTimeMs"] = stopwatch.ElapsedMilliseconds;
        }
        catch (NpgsqlException ex)
        {
            result.Error = ex.Message;
        }
        catch (OperationCanceledException)
        {
            // Cancellation by the token becomes a readable timeout message instead of the raw
            // exception text.
            result.Error = $"Connection timed out after {timeout}s";
        }
        catch (Exception ex)
        {
            result.Error = ex.Message;
        }

        return result;
    }

    private static void WriteHumanResults(List<HealthCheckResult> results)
    {
        var table = new Table()
            .AddColumn("Check")
            .AddColumn("Type")
            .AddColumn("Status")
            .AddColumn("Details");

        foreach (var result in results)
        {
            var status = result.Healthy
                ? "[green]✓ Healthy[/]"
                : $"[red]✗ {Markup.Escape(result.Error ?? "Unhealthy")}[/]";

            var details = string.Join(", ", result.Info.Select(kv => $"{kv.Key}={kv.Value}"));
            // Details longer than 50 characters are cut to the first 47 plus "...", which keeps
            // the cell at exactly 50. Type is not escaped because it is always "cli" or
            // "database".
            table.AddRow(Markup.Escape(result.Name), result.Type, status, Markup.Escape(details.Length > 50 ? details[..47] + "..." : details));
        }

        AnsiConsole.Write(table);

        var allHealthy = results.All(r => r.Healthy);
        AnsiConsole.WriteLine();
        if (allHealthy)
        {
            AnsiConsole.MarkupLine("[green]All checks passed[/]");
        }
        else
        {
            AnsiConsole.MarkupLine($"[red]{results.Count(r => !r.Healthy)} check(s) failed[/]");
        }
    }

    /// <summary>
    /// Healthy defaults to false, so every early return or caught error leaves the check unhealthy.
    /// Info keys are serialized as written, because the camel-case policy does not rename
    /// dictionary keys.
    /// </summary>
    private class HealthCheckResult
    {
        public string Name { get; set; } = "";
        public string Type { get; set; } = "";
        public bool Healthy { get; set; }
        public string? Error { get; set; }
        public Dictionary<string, object?> Info { get; } = new();
    }
}
