/*
 * Declares the MCP server command's flags and runs the server until it returns or Ctrl+C cancels
 * its token.
 */
using System.ComponentModel;
using GalteVel.Mcp;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

/// <summary>
/// Settings for the mcp-serve command.
/// </summary>
public class McpServeSettings : CommandSettings
{
    [CommandOption("--read-only")]
    [Description("Disable mutation operations (apply_migration, etc.)")]
    public bool ReadOnly { get; set; }

    [CommandOption("--allowed-envs <ENVS>")]
    [Description("Comma-separated list of allowed environment names")]
    public string? AllowedEnvs { get; set; }
}

/// <summary>
/// Runs an MCP (Model Context Protocol) server for AI agent integration.
/// </summary>
public class McpServeCommand : AsyncCommand<McpServeSettings>
{
    public override async Task<int> ExecuteAsync(CommandContext context, McpServeSettings settings)
    {
        using var cts = new CancellationTokenSource();
        // Setting e.Cancel keeps the process from terminating, so Ctrl+C only cancels the token
        // and RunAsync can stop on its own.
        ConsoleCancelEventHandler onCancel = (_, e) =>
        {
            e.Cancel = true;
            cts.Cancel();
        };
        Console.CancelKeyPress += onCancel;

        try
        {
            await GalteVel.Mcp.McpServer.RunAsync(settings, cts.Token);
        }
        finally
        {
            // The handler is detached even when RunAsync throws, so it does not outlive this
            // command.
            Console.CancelKeyPress -= onCancel;
        }
        // Returns 0 whenever RunAsync completes without throwing.
        return 0;
    }
}
