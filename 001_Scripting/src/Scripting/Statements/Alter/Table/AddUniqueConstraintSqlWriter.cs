/*
 * Turns unique constraints into CONSTRAINT ... UNIQUE clauses and hands them to
 * AddConstraintWriter for the ALTER TABLE wrapping, which returns null for a null or empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Scripting.Statements.Create.Table;

namespace Scripting.Statements.Alter.Table;

public static class AddUniqueConstraintSqlWriter
{
    public static string? Write(string schema, string name, IList<DatabaseObjects.IUniqueConstraint>? constraints,
        ScriptingOptions options)
    {
        // A null options argument falls back to default ScriptingOptions.
        if (options is null) options = new ScriptingOptions();
        return AddConstraintWriter.Write(schema, name, constraints?.Select(c =>
        {
            var clause = "CONSTRAINT " + c.Name.GetName() + " UNIQUE ( " + AddConstraintWriter.Cols(c.Columns) + " )";
            // The index tablespace is written only when tablespaces are not ignored and the
            // constraint names a non-blank one.
            if (options.IgnoreTablespace is false && string.IsNullOrWhiteSpace(c.IndexTablespace) is false)
                clause += " USING INDEX TABLESPACE " + c.IndexTablespace;
            return clause;
        }).ToList());
    }
}
