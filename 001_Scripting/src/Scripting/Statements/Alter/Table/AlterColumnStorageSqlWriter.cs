/*
 * Builds ALTER COLUMN ... SET STORAGE clauses from each column's storage type and passes them to
 * AlterColumnWriter for the ALTER TABLE wrapping.
 */
using System.Collections.Generic;
using System.Linq;
using DatabaseObjects;
using Scripting.Differences.Interfaces;

namespace Scripting.Statements.Alter.Table;

public static class AlterColumnStorageSqlWriter
{
    public static string? Write(string schema, string name, IList<ColumnStorageDifference>? cols) =>
        AlterColumnWriter.Write(schema, name,
            cols?.Select(c => "ALTER COLUMN " + c.Name.GetName() + " SET STORAGE " + Storage(c.Storage)).ToList());

    /// <summary>
    /// Maps the four storage types to their keywords; any other value maps to empty text.
    /// </summary>
    private static string Storage(StorageType s) => s switch
    {
        StorageType.Extended => "EXTENDED",
        StorageType.External => "EXTERNAL",
        StorageType.Main => "MAIN",
        StorageType.Plain => "PLAIN",
        _ => ""
    };
}
