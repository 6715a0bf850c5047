// MCP Server for PostgresCompare — exposes schema comparison tools via Model Context Protocol
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using GalteVel.Commands;
using GalteVel.Infrastructure;
using GalteVel.Mcp.Tools;
using GalteVel.Services;

namespace GalteVel.Mcp;

public static class McpServer
{
    /// <summary>
    /// Builds a generic host that exists only to serve MCP: it registers the services as
    /// singletons, talks to the client over standard input and output, and exposes each tool class
    /// listed below.
    /// </summary>
    public static async Task RunAsync(McpServeSettings settings, CancellationToken cancellationToken = default)
    {
        var builder = Host.CreateApplicationBuilder();

        // Suppress all console logging — stdout is the MCP channel
        builder.Logging.ClearProviders();

        // Register core services
        builder.Services.AddSingleton<EnvironmentManager>();
        builder.Services.AddSingleton<SchemaLoader>();
        builder.Services.AddSingleton<ComparisonService>();
        builder.Services.AddSingleton<ScriptGeneratorService>();
        // The caller's settings object itself is registered, so every tool that asks for
        // McpServeSettings gets this same instance, with its read-only flag and its allowed
        // environment list.
        builder.Services.AddSingleton(settings);

        // Register MCP server with stdio transport + all tools
        builder.Services
            .AddMcpServer(options =>
            {
                // Name and version are what the server reports to a client during the MCP
                // initialize handshake.
                options.ServerInfo = new ModelContextProtocol.Protocol.Implementation
                {
                    Name = "PostgresCompare",
                    Version = "2.0.0"
                };
            })
            .WithStdioServerTransport()
            .WithTools<ListEnvironmentsTool>()
            .WithTools<CompareSchemasTool>()
            .WithTools<GenerateMigrationTool>()
            .WithTools<GetSchemaTool>()
            .WithTools<HealthCheckTool>()
            .WithTools<ValidateSqlTool>()
            .WithTools<ApplyMigrationTool>()
            .WithTools<CreateSnapshotTool>()
            .WithTools<DetectDriftTool>()
            .WithTools<ExplainDifferenceTool>();

        var host = builder.Build();
        // Returns only when the token is cancelled or the host otherwise shuts down.
        await host.RunAsync(cancellationToken);
    }
}
