using System.Collections.Generic;
using DatabaseObjects;
using Utils;

namespace Scripting.Statements.Alter.Table;

/// <summary>
/// IDENTITY delta for one table: drop identity when the new
/// column is not IDENTITY, otherwise DROP DEFAULT then ADD GENERATED ALWAYS/BY DEFAULT AS IDENTITY.
/// </summary>
public static class AlterColumnIdentitySqlWriter
{
    public static string Write(string schema, string name, IList<IColumn> cols)
    {
        // Null or empty input returns null instead of an ALTER TABLE with no actions; clauses[0]
        // below relies on at least one column being present.
        if (cols == null || cols.Count == 0)
        {
            return null;
        }
        var clauses = new List<string>();
        foreach (var col in cols)
        {
            if (col.IdentityCol == IdentityColType.None)
            {
                clauses.Add("ALTER COLUMN " + NameUtils.GetName(col.Name) + " DROP IDENTITY");
            }
            else
            {
                // The existing default is dropped before ADD GENERATED, because PostgreSQL refuses
                // to add an identity to a column that still has a default.
                clauses.Add("ALTER COLUMN " + NameUtils.GetName(col.Name) + " DROP DEFAULT");
                clauses.Add("ALTER COLUMN " + NameUtils.GetName(col.Name) + " ADD GENERATED "
                    + (col.IdentityCol == IdentityColType.GeneratedAlways ? "ALWAYS" : "BY DEFAULT") + " AS IDENTITY");
            }
        }
        // Example: column a set to None and column b set to GeneratedAlways give "ALTER TABLE t
        // ALTER COLUMN a DROP IDENTITY", then "    , ALTER COLUMN b DROP DEFAULT" and "    , ALTER
        // COLUMN b ADD GENERATED ALWAYS AS IDENTITY;", each on its own line.
        var sql = "ALTER TABLE " + NameUtils.GetName(schema, name) + " " + clauses[0];
        for (var i = 1; i < clauses.Count; i++)
        {
            sql += System.Environment.NewLine + "    , " + clauses[i];
        }
        return sql + ";";
    }
}
