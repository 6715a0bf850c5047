/*
 * MCP tool get_schema returns a JSON-shaped description of one database. The source string is
 * first checked against the allowed-environment list, then parsed into a DataSource and loaded
 * through SchemaLoader with no filter or snapshot options. Tables, views, functions and indexes
 * are each materialized and projected into anonymous objects with snake_case member names,
 * followed by a summary of counts. An optional comma-separated schema list is passed to every
 * query on the loaded source.
 */
using System.ComponentModel;
using Comparison.Comparers;
using ModelContextProtocol.Server;
using GalteVel.Commands;
using GalteVel.Infrastructure;
using GalteVel.Services;

namespace GalteVel.Mcp.Tools;

[McpServerToolType]
public class GetSchemaTool
{
	private readonly SchemaLoader loader;
	private readonly EnvironmentManager envManager;
	private readonly McpServeSettings settings;

	public GetSchemaTool(SchemaLoader loader, EnvironmentManager envManager, McpServeSettings settings)
	{
		this.loader = loader;
		this.envManager = envManager;
		this.settings = settings;
	}

	[McpServerTool(Name = "get_schema")]
	[Description("Get the schema definition for a database — tables, views, and functions with their structure.")]
	public async Task<object> GetSchema(
		[Description("Database to inspect — environment name, postgres:// URI, or snapshot .json path")] string source,
		[Description("Optional comma-separated list of schemas to include, e.g. 'public,app'")] string? schemas = null,
		CancellationToken cancellationToken = default)
	{
		// Runs before parsing and loading, so a rejected source never opens a connection.
		this.EnforceAllowedEnvs(source);

		var ds = DataSource.Parse(source, this.envManager);
		// Progress messages from the loader are discarded.
		var progress = new Progress<string>(_ => { });

		var loaded = await this.loader.LoadAsync(ds, filterOptions: null, snapshotOptions: null, progress, cancellationToken);
		var schemaSource = loaded.SchemaSource;

		// Null leaves the filter null; "public, app" becomes ["public", "app"]. Empty entries are
		// kept, so "public," also yields "".
		var schemaFilter = schemas?.Split(',').Select(s => s.Trim()).ToList();

		// Each item is a catalog entry: schema and name come from the entry itself, while details
		// need the object built by CreateObject.
		var tablesList = schemaSource.GetTables(schemaFilter)
			.Select(c =>
			{
				var table = c.CreateObject();
				var columns = table.Columns
					.Select(col => new
					{
						name = col.Name,
						type = col.DataType,
						nullable = col.AllowsNull,
						default_value = col.Default,
						is_primary_key = col.IsPrimaryKey
					})
					.ToList();

				var foreignKeys = table.ForeignKeyConstraints
					.Select(fk => new
					{
						name = fk.Name,
						columns = fk.Columns.Select(col => col.Name).ToList(),
						references = fk.ReferencedTableSchema + "." + fk.ReferencedTable,
						referenced_columns = fk.ReferencedColumns.Select(col => col.Name).ToList()
					})
					.ToList();

				var uniqueConstraints = table.UniqueConstraints
					.Select(u => new
					{
						name = u.Name,
						columns = u.Columns.Select(col => col.Name).ToList()
					})
					.ToList();

				var checkConstraints = table.CheckConstraints
					.Select(ck => new
					{
						name = ck.Name,
						expression = ck.Expression
					})
					.ToList();

				return new
				{
					schema = c.SchemaName,
					name = c.Name,
					columns,
					foreign_keys = foreignKeys,
					unique_constraints = uniqueConstraints,
					check_constraints = checkConstraints
				};
			})
			.ToList();

		var viewsList = schemaSource.GetViews(schemaFilter)
			.Select(c =>
			{
				var view = c.CreateObject();
				return new
				{
					schema = c.SchemaName,
					name = c.Name,
					query = view.Query
				};
			})
			.ToList();

		var functionsList = schemaSource.GetFunctions(schemaFilter)
			.Select(c =>
			{
				var func = c.CreateObject();
				return new
				{
					schema = c.SchemaName,
					name = c.Name,
					return_type = func.ReturnType,
					language = func.Language
				};
			})
			.ToList();

		var indexesList = schemaSource.GetIndexes(schemaFilter)
			.Select(c =>
			{
				var index = c.CreateObject();
				return new
				{
					schema = c.SchemaName,
					table = index.TableName,
					name = c.Name,
					is_unique = index.IsUnique,
					columns = index.Columns.Select(col => col.Name).ToList()
				};
			})
			.ToList();

		// Summary counts are the lengths of the lists above.
		return new
		{
			name = loaded.Name,
			tables = tablesList,
			views = viewsList,
			functions = functionsList,
			indexes = indexesList,
			summary = new
			{
				tables = tablesList.Count,
				views = viewsList.Count,
				functions = functionsList.Count,
				indexes = indexesList.Count
			}
		};
	}

	/// <summary>
	/// No-op when no allowed list is set. Otherwise non-@ inputs pass only if they parse to
	/// something other than a DatabaseSource, such as a snapshot path, so raw postgres URIs are
	/// rejected.
	/// </summary>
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

		// Strips the '@'; with a setting of "prod, staging", "@Prod" passes because entries are
		// trimmed and compared case-insensitively.
		var envName = input[1..];
		var allowed = this.settings.AllowedEnvs.Split(',').Select(s => s.Trim()).ToList();
		if (!allowed.Contains(envName, StringComparer.OrdinalIgnoreCase))
			throw new InvalidOperationException($"Environment '{envName}' is not in the allowed list.");
	}
}
