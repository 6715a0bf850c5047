/*
 * MCP tool health_check reports connectivity and server version. A blank target checks every
 * environment from the EnvironmentManager concurrently. Any other target is checked against the
 * allowed list and parsed, and only a live DatabaseSource is accepted. CheckConnectionAsync opens
 * a connection with 10-second limits, runs SELECT version(), and returns a success or failure
 * object with the elapsed milliseconds. Errors come back inside that object rather than as
 * exceptions.
 */
using System.ComponentModel;
using System.Diagnostics;
using ModelContextProtocol.Server;
using Npgsql;
using GalteVel.Commands;
using GalteVel.Infrastructure;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class HealthCheckTool
{
	private readonly EnvironmentManager envManager;
	private readonly McpServeSettings settings;

	public HealthCheckTool(EnvironmentManager envManager, McpServeSettings settings)
	{
		this.envManager = envManager;
		this.settings = settings;
	}

	[McpServerTool(Name = "health_check")]
	[Description("Check PostgreSQL database connectivity and server version.")]
	public async Task<object> HealthCheck(
		[Description("Database to check — environment name, postgres:// URI, or leave empty to check all configured environments")] string? target = null,
		CancellationToken cancellationToken = default)
	{
		// A blank target goes straight to the all-environments path, before the allowed-list check
		// below.
		if (string.IsNullOrWhiteSpace(target))
			return await this.CheckAllEnvironmentsAsync(cancellationToken);

		this.EnforceAllowedEnvs(target);

		var ds = DataSource.Parse(target, this.envManager);
		// Snapshot paths and other non-database sources get a failure object instead of an
		// exception.
		if (ds is not DatabaseSource db)
		{
			return new { success = false, message = "Health check only supports live database connections." };
		}

		return await CheckConnectionAsync(db, cancellationToken);
	}

	private async Task<object> CheckAllEnvironmentsAsync(CancellationToken cancellationToken)
	{
		var environments = this.envManager.GetAllEnvironments();

		if (!environments.Any())
		{
			return new { results = Array.Empty<object>(), message = "No environments configured. Run 'pgc env add' to add one." };
		}

		// Task.WhenAll enumerates this query and starts every check at once; results come back in
		// the same order as the environments.
		var tasks = environments.Select(async env =>
		{
			// Built directly from the stored URI and name, without going through DataSource.Parse.
			var db = new DatabaseSource(env.Uri, env.Name);
			var result = await CheckConnectionAsync(db, cancellationToken);
			return new { environment = env.Name, result };
		});

		return new { results = await Task.WhenAll(tasks) };
	}

	private static async Task<object> CheckConnectionAsync(DatabaseSource db, CancellationToken cancellationToken)
	{
		var sw = Stopwatch.StartNew();

		try
		{
			var connectionString = db.GetConnectionBuilder();
			// Npgsql takes both values in seconds, which caps the connect and the query at 10
			// seconds each.
			connectionString.Timeout = 10;
			connectionString.CommandTimeout = 10;

			await using var conn = new NpgsqlConnection(connectionString.ConnectionString);
			await conn.OpenAsync(cancellationToken);

			await using var cmd = new NpgsqlCommand("SELECT version()", conn);
			// The cast assumes version() returns a non-null string.
			var version = (string)(await cmd.ExecuteScalarAsync(cancellationToken))!;

			sw.Stop();

			return new
			{
				success = true,
				display_name = db.DisplayName,
				response_time_ms = sw.ElapsedMilliseconds,
				version
			};
		}
		catch (Exception ex)
		{
			// Every exception, including cancellation, becomes a failure result that still reports
			// the elapsed time.
			sw.Stop();

			return new
			{
				success = false,
				display_name = db.DisplayName,
				response_time_ms = sw.ElapsedMilliseconds,
				error = ex.Message
			};
		}
	}

	private void EnforceAllowedEnvs(string input)
	{
		if (string.IsNullOrEmpty(this.settings.AllowedEnvs))
			return;

		if (!input.StartsWith('@'))
		{
			if (DataSource.Parse(input, this.envManager) is DatabaseSource)
				throw new InvalidOperationException("Only '@environment' database connections are permitted when an allowed environment list is configured.");
			return;
		}

		var envName = input[1..];
		var allowed = this.settings.AllowedEnvs.Split(',').Select(s => s.Trim()).ToList();
		if (!allowed.Contains(envName, StringComparer.OrdinalIgnoreCase))
			throw new InvalidOperationException($"Environment '{envName}' is not in the allowed list.");
	}
}
