/*
 * Builds ALTER COLUMN nullability clauses and passes them to AlterColumnWriter for the ALTER TABLE
 * wrapping.
 */
using System.Collections.Generic;
using System.Linq;
using Scripting.Differences.Interfaces;

namespace Scripting.Statements.Alter.Table;

public static class AlterColumnNullabilitySqlWriter
{
    public static string? Write(string schema, string name, IList<ColumnNullableDifference>? cols) =>
        AlterColumnWriter.Write(schema, name,
            cols?.Select(c => "ALTER COLUMN " + c.Name.GetName() + (c.Nullable ? " DROP" : " SET") + " NOT NULL")
                .ToList());
}
