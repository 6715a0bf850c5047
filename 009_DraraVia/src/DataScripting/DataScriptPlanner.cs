/*
 * Builds PostgreSQL statements as text from the row differences of one compared table.
 * GenerateTableScript turns one table's differences into DELETE, UPDATE and INSERT statements, and
 * WrapInTransaction joins several such table scripts between BEGIN and COMMIT. Every statement
 * names its table and columns through QuoteIdentifier, writes values through Literal and finds
 * rows through KeyCondition, which matches the key columns. Columns and row values are paired by
 * position, so the context's column list must be in the same order as each difference's column
 * values.
 */
using System.Globalization;
using System.Text;
using DataCompare;

namespace DataScripting;

/// <summary>
/// Turns the row differences of one compared table into INSERT, UPDATE and DELETE statements that make
/// the destination side's rows like the source side's.
/// </summary>
public class DataScriptPlanner
{
    /// <summary>
    /// Script for one table. Forward: rows only in X are inserted, different rows take X's values, rows only
    /// in Y are deleted (Reverse: the other way round). Deletes come first, then updates, then inserts.
    /// </summary>
    public string GenerateTableScript(DataScriptTableContext context,
        List<(int Id, DataRowDifference Difference)> differences, ScriptDirection direction,
        bool includeInserts, bool includeUpdates, bool includeDeletes)
    {
        // The direction decides which side supplies the values and which status means insert or
        // delete; Reverse swaps both statuses.
        var forward = direction == ScriptDirection.Forward;
        var insertStatus = forward ? DataDiffStatus.OnlyInX : DataDiffStatus.OnlyInY;
        var deleteStatus = forward ? DataDiffStatus.OnlyInY : DataDiffStatus.OnlyInX;
        var table = QuoteIdentifier(context.SchemaName) + "." + QuoteIdentifier(context.TableName);
        // Key names become column positions, matched ignoring case, so key "ID" finds column "id";
        // a name with no matching column gives -1, which KeyCondition skips.
        var keys = context.KeyColumnNames
            .Select(k => context.Columns.FindIndex(c => string.Equals(c.Name, k, StringComparison.OrdinalIgnoreCase)))
            .ToList();

        // Separate builders keep each kind of statement together whatever order the differences
        // arrive in, so the joined result groups all deletes, then all updates, then all inserts.
        var deletes = new StringBuilder();
        var updates = new StringBuilder();
        var inserts = new StringBuilder();
        foreach (var (_, difference) in differences)
        {
            var values = difference.ColumnDifferences;
            // A deleted row exists only on the destination side, so its key values are read from
            // there: from Y when forward, from X when reverse.
            if (includeDeletes && difference.DataDiffStatus == deleteStatus)
            {
                deletes.Append("DELETE FROM ").Append(table)
                    .Append(" WHERE ").Append(KeyCondition(context, keys, values, !forward)).AppendLine(";");
            }
            else if (includeUpdates && difference.DataDiffStatus == DataDiffStatus.Different)
            {
                // Only differing non-key columns within the shorter of the value and column lists
                // are set. With columns id, name and qty, key id, and only name differing, this
                // yields the single assignment "name" = 'new'.
                var sets = Enumerable.Range(0, Math.Min(values.Count, context.Columns.Count))
                    .Where(i => values[i].DataDiffStatus == DataDiffStatus.Different && !keys.Contains(i))
                    .Select(i => QuoteIdentifier(context.Columns[i].Name) + " = " + Literal(forward ? values[i].XValue : values[i].YValue))
                    .ToList();
                // A row whose only differing columns are keys, or lie past the column list, gets
                // no UPDATE, since its SET list would be empty.
                if (sets.Count == 0) continue;
                // The WHERE reads key values from the source side, the same side whose values are
                // assigned.
                updates.Append("UPDATE ").Append(table).Append(" SET ").Append(string.Join(", ", sets))
                    .Append(" WHERE ").Append(KeyCondition(context, keys, values, forward)).AppendLine(";");
            }
            else if (includeInserts && difference.DataDiffStatus == insertStatus)
            {
                // Columns and values are cut to the same length so that the column list and the
                // VALUES list stay paired one to one.
                var count = Math.Min(values.Count, context.Columns.Count);
                inserts.Append("INSERT INTO ").Append(table).Append(" (")
                    .Append(string.Join(", ", context.Columns.Take(count).Select(c => QuoteIdentifier(c.Name))))
                    .Append(") VALUES (")
                    .Append(string.Join(", ", values.Take(count).Select(v => Literal(forward ? v.XValue : v.YValue))))
                    .AppendLine(");");
            }
        }
        return deletes.ToString() + updates + inserts;
    }

    /// <summary>Joins the table scripts into one transaction.</summary>
    public string WrapInTransaction(List<string> scripts)
    {
        var sb = new StringBuilder();
        // An empty list gives just BEGIN and COMMIT.
        sb.AppendLine("BEGIN;");
        sb.AppendLine();
        foreach (var script in scripts)
        {
            // AppendLine adds a line break after each script, which leaves a blank line between
            // tables.
            sb.AppendLine(script);
        }
        sb.AppendLine("COMMIT;");
        return sb.ToString();
    }

    // The key columns' values of a row, read from X's values or Y's.
    private static string KeyCondition(DataScriptTableContext context, List<int> keys,
        IList<DataColumnDifference> values, bool fromX)
    {
        // Keys at -1 or past the row's values are dropped, and the rest are joined with AND, for
        // example "a" = 1 AND "b" IS NULL.
        return string.Join(" AND ", keys.Where(i => i >= 0 && i < values.Count).Select(i =>
        {
            var value = fromX ? values[i].XValue : values[i].YValue;
            var column = QuoteIdentifier(context.Columns[i].Name);
            // A null key value becomes IS NULL, because a comparison with = NULL never matches a
            // row in SQL.
            return value == null || value is DBNull ? column + " IS NULL" : column + " = " + Literal(value);
        }));
    }

    /// <summary>
    /// Double quotes inside a name are doubled, so my"tab becomes "my""tab"; a null name gives an
    /// empty quoted identifier.
    /// </summary>
    private static string QuoteIdentifier(string name) => "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";

    // A SQL literal; strings, dates and the like stay untyped literals that PostgreSQL reads as the column's type.
    private static string Literal(object value)
    {
        switch (value)
        {
            case null:
            case DBNull:
                return "NULL";
            case bool b:
                return b ? "TRUE" : "FALSE";
            // Integer types and decimal are written bare in the invariant culture, so a decimal
            // point is always a dot.
            case sbyte or byte or short or ushort or int or uint or long or ulong or decimal:
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            case double d:
                // The R format keeps enough digits to round-trip the value; NaN and the infinities
                // are quoted, since PostgreSQL reads them only as quoted text.
                return double.IsFinite(d) ? d.ToString("R", CultureInfo.InvariantCulture) : "'" + d.ToString(CultureInfo.InvariantCulture) + "'";
            case float f:
                return float.IsFinite(f) ? f.ToString("R", CultureInfo.InvariantCulture) : "'" + f.ToString(CultureInfo.InvariantCulture) + "'";
            case DateTime dt:
                // The F specifiers drop trailing zeros of the seven-digit fraction.
                return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
            case DateTimeOffset dto:
                // zzz appends the offset as +hh:mm, so the literal keeps the exact instant.
                return "'" + dto.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture) + "'";
            case byte[] bytes:
                // This is PostgreSQL's hex bytea form: the bytes 0x01 and 0xAB become '\x01AB'.
                return "'\\x" + Convert.ToHexString(bytes) + "'";
            default:
                // Any other value is written as its invariant string with single quotes doubled,
                // so it's becomes 'it''s'.
                return "'" + Convert.ToString(value, CultureInfo.InvariantCulture)!.Replace("'", "''") + "'";
        }
    }
}
