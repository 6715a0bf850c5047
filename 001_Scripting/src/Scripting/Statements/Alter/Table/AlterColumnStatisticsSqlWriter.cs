/*
 * Builds ALTER COLUMN ... SET STATISTICS clauses, writing each statistics value as given, and
 * passes them to AlterColumnWriter, which returns null for a null or empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Scripting.Differences.Interfaces;

namespace Scripting.Statements.Alter.Table;

public static class AlterColumnStatisticsSqlWriter
{
    public static string? Write(string schema, string name, IList<ColumnStatisticsDifference>? cols) =>
        AlterColumnWriter.Write(schema, name,
            cols?.Select(c => "ALTER COLUMN " + c.Name.GetName() + " SET STATISTICS " +
                              c.Statistics).ToList());
}
