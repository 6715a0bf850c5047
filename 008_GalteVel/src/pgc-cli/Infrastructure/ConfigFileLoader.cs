/*
 * Locates and reads the YAML config file. An explicit path must exist. Otherwise the search starts
 * at the working directory and walks up through each parent, trying four file names in order at
 * each level and stopping at the first hit. The file text is deserialized with underscore naming
 * into ConfigFile, and null is returned when no file is found. MergeWithEnvironmentManager then
 * copies named environments into the EnvironmentManager without overriding ones it already has,
 * and GenerateExample returns sample text using the same keys.
 */
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace GalteVel.Infrastructure;

public static class ConfigFileLoader
{
	/// <summary>
	/// Order decides precedence: in one directory pgc.yaml wins over pgc.yml and the dot-prefixed
	/// names, and any file in a nearer directory wins over every file in a parent.
	/// </summary>
	private static readonly string[] ConfigFileNames = ["pgc.yaml", "pgc.yml", ".pgc.yaml", ".pgc.yml"];

	public static ConfigFile? Load(string? explicitPath = null)
	{
		string? configPath = null;

		// An empty string is treated like null, so the directory search is used instead.
		if (!string.IsNullOrEmpty(explicitPath))
		{
			configPath = explicitPath;
			// A missing explicit file throws rather than falling back to the search.
			if (!File.Exists(configPath))
				throw new FileNotFoundException($"Config file not found: {configPath}");
		}
		else
		{
			var currentDir = Directory.GetCurrentDirectory();
			while (currentDir != null)
			{
				foreach (var name in ConfigFileNames)
				{
					var candidate = Path.Combine(currentDir, name);
					if (File.Exists(candidate))
					{
						configPath = candidate;
						// This break only leaves the foreach; the check below is what stops the
						// upward walk.
						break;
					}
				}

				if (configPath != null)
					break;

				// GetParent yields null at the filesystem root, which ends the loop with
				// configPath still null.
				currentDir = Directory.GetParent(currentDir)?.FullName;
			}
		}

		// No config anywhere up the tree is not an error; callers get null and must handle it.
		if (configPath == null)
			return null;

		var yaml = File.ReadAllText(configPath);
		// Underscore naming maps YAML keys onto properties, e.g. exclude_schemas to ExcludeSchemas
		// and wrap_transaction to WrapTransaction; unknown keys are skipped instead of failing the
		// load.
		var deserializer = new DeserializerBuilder()
			.WithNamingConvention(UnderscoredNamingConvention.Instance)
			.IgnoreUnmatchedProperties()
			.Build();

		return deserializer.Deserialize<ConfigFile>(yaml);
	}

	public static void MergeWithEnvironmentManager(ConfigFile config, EnvironmentManager envManager)
	{
		if (config.Environments == null)
			return;

		foreach (var (name, envConfig) in config.Environments)
		{
			// Entries without a URI are skipped, and an environment already known by the same name
			// keeps its existing definition, so the config file never overrides it.
			if (!string.IsNullOrEmpty(envConfig.Uri) && envManager.GetEnvironment(name) == null)
			{
				try
				{
					envManager.AddEnvironment(new ConnectionEnvironment
					{
						Name = name,
						Uri = envConfig.Uri,
						ReadOnly = envConfig.Readonly,
						Description = envConfig.Description
					});
				}
				catch (InvalidOperationException)
				{
					// environments file unreadable: the config's environment stays in memory only
				}
			}
		}
	}

	/// <summary>
	/// Every key here uses the underscore form the loader expects, so the sample deserializes
	/// straight into ConfigFile.
	/// </summary>
	public static string GenerateExample() => """
		# pgc.yaml - PostgresCompare CLI Configuration
		# Place this file in your project root or any parent directory.

		# Connection settings
		connection:
		  default: postgres://localhost/mydb

		# Named environments (can be referenced with @name syntax)
		environments:
		  prod:
		    uri: postgres://prod-host/mydb
		    readonly: true
		    description: Production database
		  staging:
		    uri: postgres://staging-host/mydb
		    description: Staging environment
		  local:
		    uri: postgres://localhost/mydb
		    description: Local development

		# Default comparison options
		comparison:
		  # Properties to ignore in comparisons.
		  # Valid values: owner, tablespace, privileges, comments, whitespace,
		  #               column-order, case, defaults, statistics, partitions
		  # Note: These are PROPERTIES, not object types. To exclude object types
		  #       like sequences, use the 'only' option below.
		  ignore:
		    - owner
		    - tablespace
		    - privileges
		    - comments

		  # Only compare specific object types (omit to compare all).
		  # Valid values: tables, views, functions, procedures, triggers, indexes,
		  #               sequences, types, domains, enums, extensions, schemas,
		  #               policies, roles, materialized_views, foreign_tables
		  # only:
		  #   - tables
		  #   - views
		  #   - functions

		  # Schemas to exclude from comparison (supports wildcards: * for any characters)
		  exclude_schemas:
		    - pg_catalog
		    - information_schema

		  # Object name patterns to exclude (supports wildcards)
		  exclude_patterns:
		    - "*_backup"
		    - "tmp_*"

		  # Object name patterns to include (if specified, only matching objects are compared)
		  # include_patterns:
		  #   - "public.*"

		# Output settings
		output:
		  format: human  # human, json, sql, markdown, github, quiet
		  color: auto    # auto, always, never

		# Script generation settings
		script:
		  wrap_transaction: true
		  dry_run_checks: false
		  # pre_script: path/to/pre.sql
		  # post_script: path/to/post.sql
		""";
}
