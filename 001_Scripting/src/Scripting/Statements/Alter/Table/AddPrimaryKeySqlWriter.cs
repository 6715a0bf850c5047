/*
 * Writes primary key constraints as a single-line ALTER TABLE statement in which each constraint
 * becomes an ADD CONSTRAINT ... PRIMARY KEY clause. Null or empty input yields null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Scripting.Statements.Alter.Table;

public static class AddPrimaryKeySqlWriter
{
    public static string? Write(string schema, string name, IList<DatabaseObjects.IPrimaryKeyConstraint>? constraints)
    {
        if (constraints is null || constraints.Count == 0) return null;
        var constraintClauses = constraints.Select(c =>
            "ADD CONSTRAINT " + c.Name.GetName() + " PRIMARY KEY ( " +
            string.Join(" , ", c.Columns.Select(col => col.Name.GetName())) + " )");
        // Clauses and key columns are both separated by " , ", and one semicolon closes the whole
        // statement.
        return "ALTER TABLE " + NameUtils.GetName(schema, name) + " " + string.Join(" , ", constraintClauses) + ";";
    }
}
