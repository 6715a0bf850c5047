/*
 * Writes one ALTER TABLE statement with an INHERIT or NO INHERIT line for each parent. Each line
 * is indented four spaces, and the lines are joined with Environment.NewLine.
 */
using DatabaseObjects;

namespace Scripting.Statements.Alter.Table
{
    // ALTER TABLE <name>
    //     INHERIT <parent> ,       (non-last)
    //     INHERIT <parent> ;       (last)
    // noInherit=true -> NO INHERIT <parent>.
    public static class AlterTableInheritSqlWriter
    {
        public static string? Write(string schema, string name,
                                    IList<DatabaseObjectName>? parents, bool noInherit)
        {
            // No parents means no statement at all, so the method returns null rather than an
            // empty string.
            if (parents == null || parents.Count == 0)
                return null;
            var kw = noInherit ? "NO INHERIT " : "INHERIT ";
            var lines = new List<string> { "ALTER TABLE " + NameUtils.GetName(schema, name) };
            // Every line except the last ends in " ,", and the last ends in ";". Parents a and b
            // give INHERIT a , followed by INHERIT b;.
            for (int i = 0; i < parents.Count; i++)
                lines.Add("    " + kw + NameUtils.GetName(parents[i])
                          + (i < parents.Count - 1 ? " ," : ";"));
            return string.Join(Environment.NewLine, lines);
        }
    }
}
