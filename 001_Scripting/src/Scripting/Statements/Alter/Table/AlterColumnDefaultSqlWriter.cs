/*
 * Builds ALTER COLUMN default clauses and hands them to AlterColumnWriter, which wraps them in
 * ALTER TABLE and returns null for a null or empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Scripting.Differences.Interfaces;

namespace Scripting.Statements.Alter.Table;

public static class AlterColumnDefaultSqlWriter
{
    public static string? Write(string schema, string name, IList<ColumnDefaultDifference>? cols) =>
        AlterColumnWriter.Write(schema, name,
            cols?.Select(c => "ALTER COLUMN " + c.Name.GetName() + (string.IsNullOrWhiteSpace(c.Default)
                    ? " DROP DEFAULT"
                    : " SET DEFAULT " + c.Default))
                .ToList());
}
