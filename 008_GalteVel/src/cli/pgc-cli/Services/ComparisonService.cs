/*
 * Compares two loaded PostgreSQL schema sources and returns the object-level differences, with
 * counts and elapsed time. Compare asks CreateComparisonBuilder to pick one comparison builder per
 * requested object type and merge them into one FullComparisonBuilder. It then runs Build with
 * callbacks. The result callback maps each object comparison to a diff kind, reads the type,
 * schema and name with ExtractObjectInfo, and drops objects that fail PassesFilters. Objects that
 * pass are counted and appended, keeping only non-identical properties, or null when none differ.
 * The stats and the differences list are shared with these closures, and the first error raised
 * through the error callback is rethrown once Build returns.
 */
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using Comparing.ComparableDatabaseObjects.Postgres;
using GalteVel.Infrastructure;
using GalteVel.Output;

namespace GalteVel.Services;

/// <summary>
/// Service for comparing two PostgreSQL schemas.
/// </summary>
public class ComparisonService : IComparisonService
{
    /// <summary>
    /// Compares two schemas and returns a summary of differences.
    /// </summary>
    public ComparisonResultSummary Compare(
        LoadedSchema source,
        LoadedSchema target,
        ComparisonOptions options,
        IProgress<string>? progress = null)
    {
        // Taken before the builders are created, so Duration covers setup as well as the
        // comparison run.
        var startTime = DateTime.UtcNow;
        // Filled only from inside the result callback below; identical objects are added too, with
        // DiffType.Identical.
        var differences = new List<ObjectDiff>();
        // Counters are raised for every comparison and lowered again for filtered ones, so they
        // end up counting only objects that pass the filters.
        var stats = new DiffStats();

        progress?.Report("Building comparison...");

        // Build the comparison using the appropriate source types
        var builder = CreateComparisonBuilder(
            source.SchemaSource,
            target.SchemaSource,
            options);

        // Create comparison options from CLI options
        var comparisonOptions = new Comparison.Comparers.ComparisonOptions
        {
            IgnoreColumnOrder = options.IgnoreColumnOrder,
            IgnoreOwner = options.IgnoreOwner,
            IgnoreStringWhitespace = options.IgnoreWhitespace,
            IgnoreCase = options.IgnoreCase,
            IgnoreCodeComments = options.IgnoreComments,
            IgnoreTablespace = options.IgnoreTablespace,
            IgnorePrivileges = options.IgnorePrivileges,
            IgnoreDefaults = options.IgnoreDefaults,
            IgnoreStatistics = options.IgnoreStatistics
        };

        progress?.Report("Comparing objects...");

        // Only the first error is kept (see the ??= below), and it is thrown only after Build has
        // returned rather than from inside the callback.
        Exception? buildError = null;

        // Build and run comparison
        builder.Build(
            status => progress?.Report(status),
            comparison =>
            {
                // An object present only in X counts as Added and one only in Y as Removed; any
                // status other than these and Identical is treated as Modified.
                var diffStatus = comparison.Status();
                var diffType = diffStatus == DiffStatus.Identical ? DiffType.Identical
                    : diffStatus == DiffStatus.OnlyInX ? DiffType.Added
                    : diffStatus == DiffStatus.OnlyInY ? DiffType.Removed
                    : DiffType.Modified;

                // Update stats
                switch (diffType)
                {
                    // This increment happens before filtering, which is why the matching switch
                    // below must undo it for any object that is rejected.
                    case DiffType.Identical:
                        stats.Identical++;
                        break;
                    case DiffType.Added:
                        stats.Added++;
                        break;
                    case DiffType.Modified:
                        stats.Modified++;
                        break;
                    case DiffType.Removed:
                        stats.Removed++;
                        break;
                }

                // Extract object info
                var obj = comparison.XObject ?? comparison.YObject;
                // The object falls back to YObject when XObject is null, so objects that exist
                // only on one side still get a schema and name.
                var (objectType, schema, objectName) = ExtractObjectInfo(comparison, obj);

                // Apply filters
                if (!PassesFilters(objectType, schema, objectName, options))
                {
                    // Undo stat count
                    switch (diffType)
                    {
                        // Mirrors the increment switch exactly; if a case is added to one switch
                        // without the other, the counts drift.
                        case DiffType.Identical:
                            stats.Identical--;
                            break;
                        case DiffType.Added:
                            stats.Added--;
                            break;
                        case DiffType.Modified:
                            stats.Modified--;
                            break;
                        case DiffType.Removed:
                            stats.Removed--;
                            break;
                    }
                    // A filtered object leaves no trace: it is neither counted nor added to the
                    // differences list.
                    return;
                }

                // Build property diffs
                var propertyDiffs = comparison.Differences
                    .Where(d => d.Status != DiffStatus.Identical)
                    .Select(d => new PropertyDiff
                    {
                        PropertyName = d.DifferenceProperty?.ToString() ?? d.PropertyName,
                        SourceValue = d.XValue?.ToString(),
                        TargetValue = d.YValue?.ToString()
                    })
                    .ToList();

                // Add to differences list
                differences.Add(new ObjectDiff
                {
                    ObjectType = objectType,
                    Schema = schema,
                    ObjectName = objectName,
                    TableName = (obj as DatabaseObjects.ITrigger)?.RelationName ?? (obj as DatabaseObjects.IPolicy)?.Table?.Name,
                    DiffType = diffType,
                    PropertyDiffs = propertyDiffs.Count > 0 ? propertyDiffs : null
                });
            },
            ex =>
            {
                // Every error is reported to progress, but only the first is kept for the
                // exception thrown after Build.
                progress?.Report($"Error: {ex.Message}");
                buildError ??= ex;
            },
            () => false,
            comparisonOptions);

        // The first recorded error is wrapped and kept as the inner exception, so its original
        // stack trace is not lost.
        if (buildError != null)
            throw new InvalidOperationException($"Schema comparison failed: {buildError.Message}", buildError);

        // Duration is the UTC difference from startTime, covering builder creation, the comparison
        // and all callbacks.
        var endTime = DateTime.UtcNow;

        return new ComparisonResultSummary
        {
            SourceName = source.Name,
            TargetName = target.Name,
            Stats = stats,
            Differences = differences,
            Duration = endTime - startTime
        };
    }

    /// <summary>
    /// Reads schema and name by reflection. SchemaName is tried before Schema, and Name before
    /// ObjectName. A missing property or a null value yields an empty string. For example, an
    /// object with Schema "public" and Name "users" gives (display name, "public", "users").
    /// </summary>
    private static (string objectType, string schema, string name) ExtractObjectInfo(
        Comparison.Comparison comparison,
        object? obj)
    {
        // Get object type from the comparison
        var objectType = comparison.ComparisonObjectType.DisplayName;

        // Try to get schema and name from the object
        var schema = "";
        var name = "";

        // When both sides' objects are null, schema and name stay empty. Later filters then treat
        // them as matching nothing except an empty pattern.
        if (obj != null)
        {
            var objType = obj.GetType();
            var schemaProp = objType.GetProperty("SchemaName") ?? objType.GetProperty("Schema");
            if (schemaProp != null)
            {
                schema = schemaProp.GetValue(obj)?.ToString() ?? "";
            }

            var nameProp = objType.GetProperty("Name") ?? objType.GetProperty("ObjectName");
            if (nameProp != null)
            {
                name = nameProp.GetValue(obj)?.ToString() ?? "";
            }
        }

        return (objectType, schema, name);
    }

    /// <summary>
    /// Checks run in this order: schema include, schema exclude, object type, name include, name
    /// exclude. The first failing check rejects the object. Object types are compared against the
    /// display name with spaces removed, ignoring case.
    /// </summary>
    private static bool PassesFilters(
        string objectType,
        string schema,
        string name,
        ComparisonOptions options)
    {
        // Schema filter (include)
        if (!string.IsNullOrEmpty(options.SchemaFilter))
        {
            // An exact case-insensitive match with no wildcards. For example, "public, app" allows
            // a schema named "APP", but an empty schema is rejected whenever the filter is set.
            var allowedSchemas = options.SchemaFilter.Split(',').Select(s => s.Trim());
            if (!allowedSchemas.Contains(schema, StringComparer.OrdinalIgnoreCase))
                return false;
        }

        // Schema exclusion
        if (!string.IsNullOrEmpty(options.ExcludeSchemas))
        {
            var excludedSchemas = options.ExcludeSchemas.Split(',').Select(s => s.Trim());
            foreach (var excludePattern in excludedSchemas)
            {
                // Unlike the include list, exclusions use MatchesWildcard, so "pg_*" removes every
                // schema whose name starts with "pg_".
                if (MatchesWildcard(schema, excludePattern))
                    return false;
            }
        }

        // Object type filter
        if (options.ObjectTypes != null && options.ObjectTypes.Count > 0 && !options.ObjectTypes.Contains(objectType.Replace(" ", ""), StringComparer.OrdinalIgnoreCase))
            return false;

        // Include pattern (objects must match at least one)
        if (!string.IsNullOrEmpty(options.IncludePattern))
        {
            // Patterns are matched against the object name only, not the schema. One match among
            // the comma-separated patterns is enough.
            var patterns = options.IncludePattern.Split(',').Select(s => s.Trim());
            var matches = patterns.Any(p => MatchesWildcard(name, p));
            if (!matches) return false;
        }

        // Exclude pattern (objects must not match any)
        if (!string.IsNullOrEmpty(options.ExcludePattern))
        {
            // Uses the same pattern rules as the include check; any single match rejects the
            // object.
            var patterns = options.ExcludePattern.Split(',').Select(s => s.Trim());
            var matches = patterns.Any(p => MatchesWildcard(name, p));
            if (matches) return false;
        }

        return true;
    }

    /// <summary>
    /// Only a leading and/or trailing asterisk is treated as a wildcard; an asterisk in the middle
    /// is compared literally. All matching ignores case, so "*_log" matches "audit_LOG" and
    /// "*user*" matches "AppUsers".
    /// </summary>
    private static bool MatchesWildcard(string value, string pattern)
    {
        // An empty pattern matches any value, including an empty one.
        if (string.IsNullOrEmpty(pattern)) return true;
        // An empty value fails every non-empty pattern, even "*", because this check comes first.
        if (string.IsNullOrEmpty(value)) return false;
        if (pattern == "*") return true;

        // "**" becomes an empty substring here, and Contains("") is true, so it matches any
        // non-empty value.
        if (pattern.StartsWith('*') && pattern.EndsWith('*'))
            return value.Contains(pattern[1..^1], StringComparison.OrdinalIgnoreCase);
        if (pattern.StartsWith('*'))
            return value.EndsWith(pattern[1..], StringComparison.OrdinalIgnoreCase);
        if (pattern.EndsWith('*'))
            return value.StartsWith(pattern[..^1], StringComparison.OrdinalIgnoreCase);

        return value.Equals(pattern, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A single schema name in SchemaFilter is passed down to the builders. A comma-separated list
    /// leaves the names null, so the builders see every schema and PassesFilters narrows the
    /// results afterwards.
    /// </summary>
    private static FullComparisonBuilder CreateComparisonBuilder(
        ISchemaSource sourceSchema,
        ISchemaSource targetSchema,
        ComparisonOptions options)
    {
        // Extract schema filter from options (only supports single schema for now)
        ISchemaSource sourceToUse = sourceSchema;
        ISchemaSource targetToUse = targetSchema;

        string? sourceSchemaName = null;
        string? targetSchemaName = null;

        // "public" sets both names to "public", while "public,app" leaves both null.
        if (!string.IsNullOrEmpty(options.SchemaFilter) && !options.SchemaFilter.Contains(','))
        {
            sourceSchemaName = options.SchemaFilter;
            targetSchemaName = options.SchemaFilter;
        }

        // Build list of comparison builders for requested types
        var builders = new List<IFullComparisonBuilder>();
        // A null or empty ObjectTypes set selects every builder. Entries are compared with
        // lowercase keys written without spaces, such as "materializedview" or "compositetype".
        var requestedTypes = options.ObjectTypes ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var allTypes = requestedTypes.Count == 0;

        // Add builders based on requested object types
        if (allTypes || requestedTypes.Contains("table"))
            builders.Add(new TableFullComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName, null));
        if (allTypes || requestedTypes.Contains("view"))
            builders.Add(new ViewFullComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("materializedview"))
            builders.Add(new MaterializedViewComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("trigger"))
            builders.Add(new TriggerFullComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("function"))
            builders.Add(new FunctionFullComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("procedure"))
            builders.Add(new ProcedureFullComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("index"))
            builders.Add(new IndexFullComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("sequence"))
            builders.Add(new SequenceComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("enum"))
            builders.Add(new EnumComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("domain"))
            builders.Add(new DomainFullComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("compositetype"))
            builders.Add(new CompositeTypeComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("extension"))
            builders.Add(new ExtensionFullComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));
        if (allTypes || requestedTypes.Contains("policy"))
            builders.Add(new PolicyComparisonBuilder(sourceToUse, targetToUse, sourceSchemaName, targetSchemaName));

        // Schema and role comparisons only run when no schema filter or for full database
        if (string.IsNullOrEmpty(sourceSchemaName))
        {
            // Schema and role builders are added only when no single schema name was set. With
            // SchemaFilter "public", schemas and roles are never compared, even when those types
            // are requested.
            if (allTypes || requestedTypes.Contains("schema"))
                builders.Add(new SchemaFullComparisonBuilder(sourceToUse, targetToUse));
            if (allTypes || requestedTypes.Contains("role"))
                builders.Add(new RoleFullComparisonBuilder(sourceToUse, targetToUse));
        }

        // The chosen builders are combined in the order they were added, and Build runs them as
        // one comparison.
        return new FullComparisonBuilder(builders.ToArray());
    }
}
