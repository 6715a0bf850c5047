/*
 * Builds a Markdown or HTML documentation file for a PostgreSQL schema from a command-line source.
 * The source text is first parsed into a DataSource, which can resolve @environment names through
 * an EnvironmentManager. An optional --only list turns the default object-type filter into an
 * allow-list. The schema is then loaded through SchemaLoader with that filter and rendered by
 * DocsGenerator. The result is written to a file or to standard output.
 */
using System.ComponentModel;
using Comparison.Comparers;
using GalteVel.Infrastructure;
using GalteVel.Services;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

/// <summary>
/// Settings for docs-generate command.
/// </summary>
public class DocsGenerateSettings : CommandSettings
{
    [CommandArgument(0, "<source>")]
    [Description("Database source: postgres://... URI, @environment, .json snapshot, or .sql file")]
    public required string Source { get; set; }

    [CommandOption("-o|--output <FILE>")]
    [Description("Output file (default: stdout)")]
    public string? OutputFile { get; set; }

    /// <summary>
    /// Defaults to "markdown"; the whole settings object, this value included, is handed to
    /// DocsGenerator.
    /// </summary>
    [CommandOption("-f|--format <FORMAT>")]
    [Description("Output format: markdown, html")]
    [DefaultValue("markdown")]
    public string Format { get; set; } = "markdown";

    [CommandOption("-s|--schema <SCHEMA>")]
    [Description("Document only specific schema(s), comma-separated")]
    public string? Schema { get; set; }

    /// <summary>
    /// Entries are trimmed and lowercased before matching, so "tables, Views" enables exactly
    /// tables and views and leaves every other type off.
    /// </summary>
    [CommandOption("--only <TYPES>")]
    [Description("Document only specific object types: tables,views,functions,...")]
    public string? OnlyTypes { get; set; }

    [CommandOption("--include-ddl")]
    [Description("Include full DDL/CREATE statements")]
    public bool IncludeDdl { get; set; }

    [CommandOption("--title <TITLE>")]
    [Description("Document title")]
    public string? Title { get; set; }

    [CommandOption("-q|--quiet")]
    [Description("Suppress progress output")]
    public bool Quiet { get; set; }
}

/// <summary>
/// Generate documentation from a PostgreSQL database.
/// </summary>
public class DocsGenerateCommand : AsyncCommand<DocsGenerateSettings>
{
    /// <summary>
    /// Exits with 0 on success and with 2 when the source cannot be parsed or the schema cannot be
    /// loaded.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, DocsGenerateSettings settings)
    {
        var envManager = new EnvironmentManager();
        var schemaLoader = new SchemaLoader();

        // Parse source
        DataSource sourceData;
        try
        {
            sourceData = DataSource.Parse(settings.Source, envManager);
        }
        catch (Exception ex)
        {
            // The exception text is escaped so that square brackets in it are not read as Spectre
            // markup.
            AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
            return 2;
        }

        // When --only is absent, these options are passed to the loader unchanged with their
        // default values.
        var filterOptions = new ObjectTypeFilterOptions();

        // Apply filters
        if (!string.IsNullOrEmpty(settings.OnlyTypes))
        {
            // Only include specified types
            DisableAllObjectTypes(filterOptions);
            // Every type was switched off on the line above, so only the names listed here end up
            // enabled.
            foreach (var type in settings.OnlyTypes.Split(',').Select(s => s.Trim().ToLowerInvariant()))
            {
                EnableObjectType(filterOptions, type);
            }
        }

        // Load schema
        LoadedSchema schema;
        try
        {
            // The status spinner is shown only when --quiet is not set.
            if (!settings.Quiet)
            {
                await AnsiConsole.Status()
                    .StartAsync($"Loading {sourceData.DisplayName}...", async ctx =>
                    {
                        schema = await schemaLoader.LoadAsync(sourceData, filterOptions);
                    });
            }

            schema = await schemaLoader.LoadAsync(sourceData, filterOptions);
        }
        catch (Exception ex)
        {
            // A load failure is reported the same way as a source parse failure and also exits
            // with 2.
            AnsiConsole.MarkupLine($"[red]Error loading schema:[/] {Markup.Escape(ex.Message)}");
            return 2;
        }

        if (!settings.Quiet)
        {
            AnsiConsole.MarkupLine("[blue]Generating documentation...[/]");
        }

        // Generate documentation
        var docsGenerator = new DocsGenerator(settings);
        var content = docsGenerator.Generate(schema);

        // Output
        if (!string.IsNullOrEmpty(settings.OutputFile))
        {
            // The whole document is written in one call, replacing any existing file at that path.
            await File.WriteAllTextAsync(settings.OutputFile, content);
            if (!settings.Quiet)
            {
                AnsiConsole.MarkupLine($"[green]✓[/] Documentation saved to [blue]{settings.OutputFile}[/]");
            }
        }
        else
        {
            // Console.WriteLine prints the generated content as it is, whereas
            // AnsiConsole.MarkupLine would try to read brackets in it as markup.
            Console.WriteLine(content);
        }

        return 0;
    }

    /// <summary>
    /// Clears all fourteen type flags. This list has to stay in step with the cases in
    /// EnableObjectType, or a type could never be turned back on.
    /// </summary>
    private static void DisableAllObjectTypes(ObjectTypeFilterOptions options)
    {
        options.CompareTables = false;
        options.CompareViews = false;
        options.CompareMaterializedViews = false;
        options.CompareFunctions = false;
        options.CompareProcedures = false;
        options.CompareIndexes = false;
        options.CompareSequences = false;
        options.CompareEnums = false;
        options.CompareDomains = false;
        options.CompareCompositeTypes = false;
        options.CompareTriggers = false;
        options.CompareExtensions = false;
        options.ComparePolicies = false;
        options.CompareSchemas = false;
    }

    /// <summary>
    /// Expects input that is already trimmed and lowercased, and accepts singular or plural forms.
    /// "type" or "types" maps to composite types, and materialized views match only "mview" or
    /// "materializedview". An unrecognized name matches no case and changes nothing, so "--only
    /// foo" leaves every type disabled.
    /// </summary>
    private static void EnableObjectType(ObjectTypeFilterOptions options, string type)
    {
        switch (type)
        {
            case "table" or "tables":
                options.CompareTables = true;
                break;
            case "view" or "views":
                options.CompareViews = true;
                break;
            case "mview" or "materializedview":
                options.CompareMaterializedViews = true;
                break;
            case "function" or "functions":
                options.CompareFunctions = true;
                break;
            case "procedure" or "procedures":
                options.CompareProcedures = true;
                break;
            case "index" or "indexes":
                options.CompareIndexes = true;
                break;
            case "sequence" or "sequences":
                options.CompareSequences = true;
                break;
            case "enum" or "enums":
                options.CompareEnums = true;
                break;
            case "domain" or "domains":
                options.CompareDomains = true;
                break;
            case "type" or "types":
                options.CompareCompositeTypes = true;
                break;
            case "trigger" or "triggers":
                options.CompareTriggers = true;
                break;
            case "extension" or "extensions":
                options.CompareExtensions = true;
                break;
            case "policy" or "policies":
                options.ComparePolicies = true;
                break;
            case "schema" or "schemas":
                options.CompareSchemas = true;
                break;
        }
    }
}
