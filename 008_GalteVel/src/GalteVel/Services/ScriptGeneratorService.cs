/*
 * Turns two loaded schemas into the text of a PostgreSQL migration script. GenerateScript first
 * runs a comparison through a FullComparisonBuilder, which CreateComparisonBuilder assembles from
 * per-object-type builders chosen by the options, and it keeps only the results that are not
 * Identical. If nothing differs, it returns a short header-only script. Otherwise it merges the
 * dependency, rule-dependency and sequence-ownership lists from both catalogs,
 * PgChangeScriptCreator turns them into a plan, and FormatScript wraps that plan with a header and
 * the optional pre- and post-deployment text. The class has no fields, so each call is
 * independent.
 */
using Catalogs;
using Comparing.ComparableDatabaseObjects.Postgres;
using GalteVel.Commands;
using Scripting.Formatting;
using ScriptPlanning;
using System.Text;

namespace GalteVel.Services;

/// <summary>
/// Generates migration scripts from schema comparisons.
/// </summary>
public class ScriptGeneratorService
{
    /// <summary>
    /// Generates a migration script.
    /// </summary>
    public string GenerateScript(
        LoadedSchema source,
        LoadedSchema target,
        ComparisonOptions options,
        ScriptGeneratorOptions scriptOptions,
        IProgress<string>? progress = null)
    {
        // Progress is optional throughout; with a null reporter the null-conditional calls do
        // nothing and generation runs silently.
        progress?.Report("Building comparison...");

        // Build full comparison
        var comparisons = RunComparison(source, target, options, progress);

        // This early return skips catalog merging and planning, and its output has only the header
        // lines and a no-changes notice, with no change count and no pre- or post-script.
        if (!comparisons.Any())
        {
            // No changes - generate empty script with header
            return GenerateEmptyScript(source.Name, target.Name, scriptOptions);
        }

        progress?.Report("Generating migration script...");

        // Create the dependency and type information from catalogs
        var pgDepends = GetDependencies(source, target);
        // Unlike GetDependencies, this and the next call concatenate the source and target lists
        // without removing duplicates.
        var ruleDependencies = GetRuleDependencies(source, target);
        var sequenceOwnerships = GetSequenceOwnerships(source, target);

        // Generate the change script
        var scriptOptionsCore = new Scripting.Statements.Create.Table.ScriptingOptions
        {
            IncludeProgressLogging = scriptOptions.IncludeProgressLogging,
            IgnoreOwner = options.IgnoreOwner
        };

        // calculateDependencies is true only when at least one merged list has entries; for
        // example, when neither schema has a Catalog, all three lists are empty and the creator is
        // told not to calculate dependencies.
        var creator = new PgChangeScriptCreator();
        var plan = creator.CreateChangeScript(
            comparisons,
            scriptOptions.Direction,
            pgDepends,
            scriptOptionsCore,
            calculateDependencies: pgDepends.Count > 0 || ruleDependencies.Count > 0 || sequenceOwnerships.Count > 0,
            includeTransactionStatements: scriptOptions.WrapTransaction,
            ruleDependencies: ruleDependencies,
            sequenceOwnerships: sequenceOwnerships);

        // The plan is formatted here, and that is where the change count in the header comes from.
        return FormatScript(plan, source.Name, target.Name, scriptOptions);
    }

    /// <summary>
    /// Gathers every non-identical comparison produced by the builder's callbacks, and turns any
    /// reported build error into an exception once Build has returned.
    /// </summary>
    private List<Comparison.Comparison> RunComparison(
        LoadedSchema source,
        LoadedSchema target,
        ComparisonOptions options,
        IProgress<string>? progress)
    {
        var comparisons = new List<Comparison.Comparison>();
        // Only the first error is kept because ??= assigns only while buildError is still null;
        // later errors are passed to progress and then dropped.
        Exception? buildError = null;
        
        // Build builders based on schema sources
        var builder = CreateComparisonBuilder(source.SchemaSource, target.SchemaSource, options);
        
        // Convert options to comparers options
        var compareOptions = new Comparison.Comparers.ComparisonOptions
        {
            IgnoreColumnOrder = options.IgnoreColumnOrder,
            IgnoreOwner = options.IgnoreOwner,
            IgnoreStringWhitespace = options.IgnoreWhitespace,
            IgnoreCase = options.IgnoreCase,
            IgnoreCodeComments = options.IgnoreComments,
            IgnoreTablespace = options.IgnoreTablespace,
            IgnorePrivileges = options.IgnorePrivileges,
            IgnoreDefaults = options.IgnoreDefaults,
            IgnoreStatistics = options.IgnoreStatistics,
        };

        // The callbacks in order report status text, collect differing comparisons, record errors,
        // and supply a delegate that always returns false; the last argument carries the option
        // flags mapped from the command options.
        builder.Build(
            status => progress?.Report(status),
            comparison => { if (comparison.Status() != Comparison.DiffStatus.Identical)
                            { comparisons.Add(comparison); } },
            ex => { progress?.Report($"Error: {ex.Message}"); buildError ??= ex; },
            () => false,
            compareOptions);

        // The exception wraps the first captured error as its inner exception, so the original
        // stack trace is kept for callers.
        if (buildError != null)
            throw new InvalidOperationException($"Schema comparison failed: {buildError.Message}", buildError);

        return comparisons;
    }

    /// <summary>
    /// Merges pg_depend-style rows, with source entries first and all of them kept, including any
    /// duplicates among themselves. A target entry is added only if no entry already in the list
    /// has the same ObjId and RefObjId pair. Example: source (10,20) and target (10,20),(10,30)
    /// give (10,20),(10,30).
    /// </summary>
    private static List<PgDepend> GetDependencies(LoadedSchema source, LoadedSchema target)
    {
        var deps = new List<PgDepend>();

        if (source.Catalog?.PgDepends != null)
            deps.AddRange(source.Catalog.PgDepends);

        if (target.Catalog?.PgDepends != null)
        {
            // Only add target deps that don't conflict
            foreach (var dep in target.Catalog.PgDepends)
            {
                // Each check scans the whole growing list, so the merge is quadratic in the number
                // of rows; a repeated pair inside the target list is also rejected once its first
                // copy has been added.
                if (!deps.Any(d => d.ObjId == dep.ObjId && d.RefObjId == dep.RefObjId))
                    deps.Add(dep);
            }
        }

        return deps;
    }

    /// <summary>
    /// Plain concatenation, source first; a rule dependency present in both catalogs appears twice.
    /// </summary>
    private static List<RuleTableDependency> GetRuleDependencies(LoadedSchema source, LoadedSchema target)
    {
        var deps = new List<RuleTableDependency>();

        if (source.Catalog?.RuleTableDependencies != null)
            deps.AddRange(source.Catalog.RuleTableDependencies);

        if (target.Catalog?.RuleTableDependencies != null)
            deps.AddRange(target.Catalog.RuleTableDependencies);

        return deps;
    }

    /// <summary>
    /// Same concatenation as GetRuleDependencies: source ownerships first, then target ones, with
    /// no de-duplication.
    /// </summary>
    private static List<SequenceOwnership> GetSequenceOwnerships(LoadedSchema source, LoadedSchema target)
    {
        var owners = new List<SequenceOwnership>();

        if (source.Catalog?.SequenceOwnerships != null)
            owners.AddRange(source.Catalog.SequenceOwnerships);

        if (target.Catalog?.SequenceOwnerships != null)
            owners.AddRange(target.Catalog.SequenceOwnerships);

        return owners;
    }

    /// <summary>
    /// Builds the final text in a fixed order: an optional pre-deployment block, the formatted plan
    /// with its inserted header, then an optional post-deployment block.
    /// </summary>
    private static string FormatScript(
        ScriptPlan plan,
        string sourceName,
        string targetName,
        ScriptGeneratorOptions options)
    {
        var sb = new StringBuilder();

        // Pre-script
        if (!string.IsNullOrWhiteSpace(options.PreScript))
        {
            // The banner and the pre-script are written only when PreScript has some
            // non-whitespace content, so an all-blank value adds nothing.
            sb.AppendLine("-- ═══════════════════════════════════════════════════════════════");
            sb.AppendLine("-- PRE-DEPLOYMENT SCRIPT");
            sb.AppendLine("-- ═══════════════════════════════════════════════════════════════");
            sb.AppendLine();
            // The user text is appended verbatim; nothing here validates or escapes it.
            sb.AppendLine(options.PreScript);
            sb.AppendLine();
        }

        // Format main script
        var formatter = new PgScriptFormatter();
        // Formatting happens before the header is built, but the header is still placed at the
        // front of the formatted script by InsertHeader.
        var formattedScript = formatter.Format(plan);

        // Insert header
        var header = $"-- PostgresCompare Migration Script\r\n-- Source: {sourceName}\r\n-- Target: {targetName}\r\n-- Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC\r\n-- Changes: {plan.Changes.Count} statements\r\n";
        formattedScript.InsertHeader(header);

        // ScriptText is called with null; the resulting text is appended as one line block after
        // any pre-script.
        var mainScript = formattedScript.ScriptText(null);
        sb.AppendLine(mainScript);

        // Post-script
        if (!string.IsNullOrWhiteSpace(options.PostScript))
        {
            // A blank line separates the main script from the post-deployment banner; like the
            // pre-script, this block is skipped for blank or whitespace-only text.
            sb.AppendLine();
            sb.AppendLine("-- ═══════════════════════════════════════════════════════════════");
            sb.AppendLine("-- POST-DEPLOYMENT SCRIPT");
            sb.AppendLine("-- ═══════════════════════════════════════════════════════════════");
            sb.AppendLine();
            sb.AppendLine(options.PostScript);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Used only when the comparison found no differences; the generated time is in UTC, like the
    /// full header.
    /// </summary>
    private static string GenerateEmptyScript(string sourceName, string targetName, ScriptGeneratorOptions options)
    {
        var sb = new StringBuilder();
        sb.AppendLine("-- PostgresCompare Migration Script");
        sb.AppendLine($"-- Source: {sourceName}");
        sb.AppendLine($"-- Target: {targetName}");
        sb.AppendLine($"-- Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");
        sb.AppendLine();
        sb.AppendLine("-- No changes detected. Schemas are identical.");
        sb.AppendLine();

        return sb.ToString();
    }

    /// <summary>
    /// Chooses which per-type builders run from the schema filter and type filter, then combines
    /// them into one FullComparisonBuilder.
    /// </summary>
    private static Comparison.FullComparisonBuilder CreateComparisonBuilder(
        Comparison.Comparers.ISchemaSource sourceSchema,
        Comparison.Comparers.ISchemaSource targetSchema,
        ComparisonOptions options)
    {
        // Get source and target
        var fromSource = sourceSchema;
        // The same two sources are passed unchanged to every builder.
        var toSource = targetSchema;
        
        string? sourceSchemaName = null;
        string? targetSchemaName = null;
        // A schema name is applied only for a single, comma-free filter. For example, "public"
        // sets both names to "public", while "a,b" leaves both null, so no schema name is passed
        // to the builders here.
        if (!string.IsNullOrEmpty(options.SchemaFilter) && !options.SchemaFilter.Contains(','))
        {
            sourceSchemaName = options.SchemaFilter;
            targetSchemaName = options.SchemaFilter;
        }

        // By default, include all comparison types.
        // When --type is specified with filters, only include those types.
        var typeFilter = options.ObjectTypes ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // A null ObjectTypes becomes an empty set, so hasFilter is false and every builder not
        // marked as explicit-only is added. Membership checks use whatever comparer the supplied
        // set was built with.
        var hasFilter = typeFilter.Count > 0;

        // Builders go into the final array in the order they are added below.
        var comparisonBuilders = new List<Comparison.IFullComparisonBuilder>();

        // Add comparison builders based on requested object types
        if (!hasFilter || typeFilter.Contains("table"))
            comparisonBuilders.Add(new TableFullComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName, null));
        
        if (!hasFilter || typeFilter.Contains("view"))
            comparisonBuilders.Add(new ViewFullComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));
        
        if (!hasFilter || typeFilter.Contains("materializedview"))
            comparisonBuilders.Add(new MaterializedViewComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));
        
        if (!hasFilter || typeFilter.Contains("trigger"))
            comparisonBuilders.Add(new TriggerFullComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));
        
        if (!hasFilter || typeFilter.Contains("function"))
            comparisonBuilders.Add(new FunctionFullComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));
        
        if (!hasFilter || typeFilter.Contains("procedure"))
            comparisonBuilders.Add(new ProcedureFullComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));
        
        if (!hasFilter || typeFilter.Contains("index"))
            comparisonBuilders.Add(new IndexFullComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));
        
        if (!hasFilter || typeFilter.Contains("sequence"))
            comparisonBuilders.Add(new SequenceComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));
        
        if (!hasFilter || typeFilter.Contains("enum"))
            comparisonBuilders.Add(new EnumComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));
        
        if (!hasFilter || typeFilter.Contains("domain"))
            comparisonBuilders.Add(new DomainFullComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("compositetype"))
            comparisonBuilders.Add(new CompositeTypeComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("extension"))
            comparisonBuilders.Add(new ExtensionFullComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("policy"))
            comparisonBuilders.Add(new PolicyComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("aggregate"))
            comparisonBuilders.Add(new AggregateComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("collation"))
            comparisonBuilders.Add(new CollationComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("foreigntable"))
            comparisonBuilders.Add(new ForeignTableComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("operator"))
            comparisonBuilders.Add(new OperatorComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("range"))
            comparisonBuilders.Add(new RangeComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        if (!hasFilter || typeFilter.Contains("statistics"))
            comparisonBuilders.Add(new StatisticsComparisonBuilder(fromSource, toSource, sourceSchemaName, targetSchemaName));

        // Catalog-based comparison builders (only when comparing whole database)
        if (string.IsNullOrEmpty(sourceSchemaName))
        {
            // Schema and role builders run only when no single schema name was set, which includes
            // comma-separated filters.
            if (!hasFilter || typeFilter.Contains("schema"))
                comparisonBuilders.Add(new SchemaFullComparisonBuilder(fromSource, toSource));
            if (!hasFilter || typeFilter.Contains("role"))
                comparisonBuilders.Add(new RoleFullComparisonBuilder(fromSource, toSource));
            // The remaining catalog-level builders also require both sides to be
            // PgCatalogSchemaSource instances; any other source type on either side skips them
            // all.
            if (fromSource is PgCatalogSchemaSource && toSource is PgCatalogSchemaSource)
            {
                if (!hasFilter || typeFilter.Contains("accessmethod"))
                    comparisonBuilders.Add(new AccessMethodComparisonBuilder(fromSource, toSource, "", ""));
                if (!hasFilter || typeFilter.Contains("cast"))
                    comparisonBuilders.Add(new CastComparisonBuilder(fromSource, toSource));
                if (!hasFilter || typeFilter.Contains("conversion"))
                    comparisonBuilders.Add(new ConversionComparisonBuilder(fromSource, toSource, "", ""));
                if (!hasFilter || typeFilter.Contains("eventtrigger"))
                    comparisonBuilders.Add(new EventTriggerComparisonBuilder(fromSource, toSource));
                // Alias type names are accepted here and for servers and text search
                // configurations, so "fdw" and "foreigndatawrapper" select the same builder.
                if (!hasFilter || typeFilter.Contains("foreigndatawrapper") || typeFilter.Contains("fdw"))
                    comparisonBuilders.Add(new ForeignDataWrapperComparisonBuilder(fromSource, toSource));
                if (!hasFilter || typeFilter.Contains("foreignserver") || typeFilter.Contains("server"))
                    comparisonBuilders.Add(new ForeignServerComparisonBuilder(fromSource, toSource));
                if (!hasFilter || typeFilter.Contains("operatorfamily"))
                    comparisonBuilders.Add(new OperatorFamilyComparisonBuilder(fromSource, toSource, "", ""));
                if (!hasFilter || typeFilter.Contains("publication"))
                    comparisonBuilders.Add(new PublicationComparisonBuilder(fromSource, toSource));
                if (!hasFilter || typeFilter.Contains("subscription"))
                    comparisonBuilders.Add(new SubscriptionComparisonBuilder(fromSource, toSource));
                if (!hasFilter || typeFilter.Contains("tablespace"))
                    comparisonBuilders.Add(new TablespaceComparisonBuilder(fromSource, toSource));
                if (!hasFilter || typeFilter.Contains("textsearchparser"))
                    comparisonBuilders.Add(new TextSearchParserComparisonBuilder(fromSource, toSource, "", ""));
                if (!hasFilter || typeFilter.Contains("textsearchtemplate"))
                    comparisonBuilders.Add(new TextSearchTemplateComparisonBuilder(fromSource, toSource, "", ""));
                if (!hasFilter || typeFilter.Contains("textsearchdictionary"))
                    comparisonBuilders.Add(new TextSearchDictionaryComparisonBuilder(fromSource, toSource, "", ""));
                if (!hasFilter || typeFilter.Contains("textsearchconfiguration") || typeFilter.Contains("textsearchconfig"))
                    comparisonBuilders.Add(new TextSearchConfigurationComparisonBuilder(fromSource, toSource, "", ""));
                if (!hasFilter || typeFilter.Contains("usermapping"))
                    comparisonBuilders.Add(new UserMappingComparisonBuilder(fromSource, toSource));
                // Database and Settings builders only run when explicitly requested
                if (typeFilter.Contains("database"))
                    comparisonBuilders.Add(new DatabaseFullComparisonBuilder(fromSource, toSource));
                // Both "settings" and "setting" select this builder; like the database builder, it
                // has no unfiltered default, so a run with no type filter never adds it.
                if (typeFilter.Contains("settings") || typeFilter.Contains("setting"))
                    comparisonBuilders.Add(new SettingsFullComparisonBuilder(fromSource, toSource));
            }
        }
        
        // The combined builder is handed the array built above and drives all of them when
        // RunComparison calls Build.
        return new Comparison.FullComparisonBuilder(comparisonBuilders.ToArray());
    }
}
