/*
 * Renders check constraints as ALTER TABLE ... ADD statements: each one becomes a CONSTRAINT name
 * CHECK ( expression ) clause with the expression written as given, and AddConstraintWriter wraps
 * the list, returning null for a null or empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Scripting.Statements.Alter.Table;

public static class AddCheckConstraintSqlWriter
{
    public static string? Write(string schema, string name, IList<DatabaseObjects.ICheckConstraint>? constraints)
    {
        return AddConstraintWriter.Write(schema, name,
            constraints?.Select(c => "CONSTRAINT " + c.Name.GetName() + " CHECK ( " + c.Expression + " )").ToList());
    }
}
