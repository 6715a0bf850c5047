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
        await McpServer.RunAsync(settings, CancellationToken.None);
        return 0;
    }
}
