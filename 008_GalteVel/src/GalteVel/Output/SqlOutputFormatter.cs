/*
 * Writes a comparison summary to a TextWriter as a PostgreSQL migration script. WriteResult prints
 * a comment header, an optional BEGIN and the pre-script, then DROP statements for removed
 * objects, then per-type sections in which modified and added objects appear as comment blocks,
 * then the post-script and an optional COMMIT. GetObjectTypeOrder ranks object types; sections use
 * that rank forward and drops use it reversed. GetFullName and QuoteIdentifier build the names,
 * and NormalizeSqlObjectType maps types to SQL keywords for drops.
 */
using GalteVel.Output;

namespace GalteVel.Output;

/// <summary>
/// Generates SQL migration script.
/// </summary>
public class SqlOutputFormatter : IOutputFormatter
{
    /// <summary>
    /// When _wrapTransaction is set, BEGIN is written before the pre-script and COMMIT after the
    /// post-script, so both scripts sit inside the transaction.
    /// </summary>
    private readonly bool _wrapTransaction;
    private readonly string? _preScript;
    private readonly string? _postScript;
    
    public SqlOutputFormatter(bool wrapTransaction = false, string? preScript = null, string? postScript = null)
    {
        _wrapTransaction = wrapTransaction;
        _preScript = preScript;
        _postScript = postScript;
    }
    
    public void WriteResult(ComparisonResultSummary result, TextWriter writer)
    {
        writer.WriteLine("-- PostgresCompare Migration Script");
        writer.WriteLine($"-- Source: {result.SourceName}");
        writer.WriteLine($"-- Target: {result.TargetName}");
        // The timestamp comes from the UTC clock, so two runs over the same result give different
        // text.
        writer.WriteLine($"-- Generated: {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");
        writer.WriteLine($"-- Changes: {result.Stats.Added} new, {result.Stats.Modified} modified, {result.Stats.Removed} dropped");
        writer.WriteLine();
        
        if (_wrapTransaction)
        {
            writer.WriteLine("BEGIN;");
            writer.WriteLine();
        }
        
        // Pre-script
        if (!string.IsNullOrWhiteSpace(_preScript))
        {
            writer.WriteLine("-- ═══════════════════════════════════════════════════════════════");
            writer.WriteLine("-- PRE-DEPLOYMENT SCRIPT");
            writer.WriteLine("-- ═══════════════════════════════════════════════════════════════");
            writer.WriteLine();
            writer.WriteLine(_preScript);
            writer.WriteLine();
        }
        
        // Group differences by type for better organization
        var groupedDiffs = result.Differences
            .Where(d => d.DiffType != DiffType.Identical)
            .GroupBy(d => d.ObjectType)
            .OrderBy(g => GetObjectTypeOrder(g.Key));
        
        // Drop removed objects in reverse creation order so dependents go first; unranked types (roles, ...) stay last
        foreach (var group in groupedDiffs.Where(g => GetObjectTypeOrder(g.Key) < 99).Reverse()
                     .Concat(groupedDiffs.Where(g => GetObjectTypeOrder(g.Key) >= 99)))
        {
            // For example, groups SCHEMA (0), TABLE (6) and an unranked ROLE (99) are dropped as
            // TABLE, SCHEMA, ROLE, while the section loop below lists them as SCHEMA, TABLE, ROLE.
            foreach (var diff in group.Where(d => d.DiffType == DiffType.Removed))
            {
                WriteDropStatement(diff, writer);
            }
        }
        
        // Every drop is written before the first section header. Each group gets a header even if
        // it holds only removed objects, and within a group modified objects come before added
        // ones.
        foreach (var group in groupedDiffs)
        {
            writer.WriteLine($"-- ═══════════════════════════════════════════════════════════════");
            // The plural comes from upper-casing the key and appending S, so "table" becomes
            // TABLES.
            writer.WriteLine($"-- {group.Key.ToUpper()}S");
            writer.WriteLine($"-- ═══════════════════════════════════════════════════════════════");
            writer.WriteLine();
            
            foreach (var diff in group.Where(d => d.DiffType == DiffType.Modified))
            {
                WriteAlterStatement(diff, writer);
            }
            
            foreach (var diff in group.Where(d => d.DiffType == DiffType.Added))
            {
                WriteCreateStatement(diff, writer);
            }
        }
        
        // Post-script
        if (!string.IsNullOrWhiteSpace(_postScript))
        {
            writer.WriteLine("-- ═══════════════════════════════════════════════════════════════");
            writer.WriteLine("-- POST-DEPLOYMENT SCRIPT");
            writer.WriteLine("-- ═══════════════════════════════════════════════════════════════");
            writer.WriteLine();
            writer.WriteLine(_postScript);
            writer.WriteLine();
        }
        
        if (_wrapTransaction)
        {
            writer.WriteLine("COMMIT;");
        }
    }
    
    private static void WriteDropStatement(ObjectDiff diff, TextWriter writer)
    {
        var fullName = GetFullName(diff);
        var objType = NormalizeSqlObjectType(diff.ObjectType);
        // With a TableName, the object is named without its schema and the table is
        // schema-qualified, so trigger trg on public.Orders gives DROP TRIGGER IF EXISTS trg ON
        // public."Orders". Without a TableName, GetFullName supplies the name.
        writer.WriteLine($"-- DROP: {fullName}");
        // A trigger or policy is named alone, ON its table
        writer.WriteLine(diff.TableName == null ? $"DROP {objType} IF EXISTS {fullName};"
            : $"DROP {objType} IF EXISTS {QuoteIdentifier(diff.ObjectName)} ON {QuoteIdentifier(diff.Schema)}.{QuoteIdentifier(diff.TableName)};");
        writer.WriteLine();
    }
    
    private static void WriteAlterStatement(ObjectDiff diff, TextWriter writer)
    {
        var fullName = GetFullName(diff);
        writer.WriteLine($"-- MODIFY: {fullName}");
        
        // This is a simplified version - real implementation would generate specific ALTER statements
        if (diff.PropertyDiffs != null && diff.PropertyDiffs.Count > 0)
        {
            foreach (var prop in diff.PropertyDiffs)
            {
                // Each property difference is printed as a comment, source value then target
                // value, so no executable statement is emitted for a modified object.
                writer.WriteLine($"--   {prop.PropertyName}: {prop.SourceValue} -> {prop.TargetValue}");
            }
        }
        
        writer.WriteLine($"-- TODO: Generate ALTER statement for {diff.ObjectType} {fullName}");
        writer.WriteLine("-- Use 'pgc script' command for full migration SQL");
        writer.WriteLine();
    }
    
    private static void WriteCreateStatement(ObjectDiff diff, TextWriter writer)
    {
        // Added objects produce only comment lines with their type and full name.
        var fullName = GetFullName(diff);
        writer.WriteLine($"-- CREATE: {fullName}");
        writer.WriteLine($"-- TODO: Generate CREATE statement for {diff.ObjectType} {fullName}");
        writer.WriteLine("-- Use 'pgc script' command for full migration SQL");
        writer.WriteLine();
    }
    
    private static string GetFullName(ObjectDiff diff)
    {
        // A null or empty schema yields the object name alone, so ObjectName Users with no schema
        // gives "Users" in double quotes.
        if (string.IsNullOrEmpty(diff.Schema))
            return QuoteIdentifier(diff.ObjectName);
        return $"{QuoteIdentifier(diff.Schema)}.{QuoteIdentifier(diff.ObjectName)}";
    }
    
    private static string QuoteIdentifier(string name)
    {
        // Embedded double quotes are doubled inside the added quotes, so my"col becomes "my""col".
        // Names that need no quoting, such as users, come back unchanged.
        if (NeedsQuoting(name))
            return $"\"{name.Replace("\"", "\"\"")}\"";
        return name;
    }
    
    private static bool NeedsQuoting(string name)
    {
        // Null or empty names are not quoted. A name is quoted if it starts with a digit, holds
        // anything but letters, digits and underscore, or has an uppercase letter, as in 9lives,
        // order-id or Orders. char.IsLetterOrDigit accepts non-ASCII letters, so café stays bare.
        if (string.IsNullOrEmpty(name)) return false;
        
        // Starts with digit
        if (char.IsDigit(name[0])) return true;
        
        // Contains special chars or uppercase
        if (!name.All(c => char.IsLetterOrDigit(c) || c == '_')) return true;
        if (name.Any(char.IsUpper)) return true;
        
        return false;
    }
    
    private static string NormalizeSqlObjectType(string objectType)
    {
        // Upper-casing first makes the match case-insensitive. ENUM and COMPOSITETYPE both become
        // TYPE, MATERIALIZEDVIEW gains a space, and any unlisted type comes back upper-cased, so
        // role gives ROLE.
        return objectType.ToUpperInvariant() switch
        {
            "TABLE" => "TABLE",
            "VIEW" => "VIEW",
            "MATERIALIZEDVIEW" => "MATERIALIZED VIEW",
            "FUNCTION" => "FUNCTION",
            "PROCEDURE" => "PROCEDURE",
            "INDEX" => "INDEX",
            "TRIGGER" => "TRIGGER",
            "SEQUENCE" => "SEQUENCE",
            "SCHEMA" => "SCHEMA",
            "EXTENSION" => "EXTENSION",
            "ENUM" => "TYPE",
            "DOMAIN" => "DOMAIN",
            "COMPOSITETYPE" => "TYPE",
            "POLICY" => "POLICY",
            _ => objectType.ToUpperInvariant()
        };
    }
    
    private static int GetObjectTypeOrder(string objectType)
    {
        // Unlisted types get 99, which WriteResult uses to place them last in both the drop pass
        // and the section pass.
        return objectType.ToUpperInvariant() switch
        {
            "SCHEMA" => 0,
            "EXTENSION" => 1,
            "ENUM" => 2,
            "DOMAIN" => 3,
            "COMPOSITETYPE" => 4,
            "SEQUENCE" => 5,
            "TABLE" => 6,
            "VIEW" => 7,
            "MATERIALIZEDVIEW" => 8,
            "FUNCTION" => 9,
            "PROCEDURE" => 10,
            "INDEX" => 11,
            "TRIGGER" => 12,
            "POLICY" => 13,
            _ => 99
        };
    }
}
