/*
 * Writes CREATE PUBLICATION either FOR ALL TABLES or for a listed set of tables. A WITH ( PUBLISH
 * = ... ) line follows when any of the four operation flags is off, and the semicolon is appended
 * to the last line produced.
 */
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreatePublicationSqlWriter
{
    public static string Write(IPublication p)
    {
        var sql = new List<string>();

        sql.Add("CREATE PUBLICATION " + NameUtils.GetName(p) + (p.AllTables ? " FOR ALL TABLES" : ""));

        // When AllTables is false and there are no tables, only the name line is written.
        if (!p.AllTables && p.IncludedTables.Count > 0)
        {
            sql.Add("    FOR TABLE " + string.Join(" , ", p.IncludedTables.Select(t => NameUtils.GetName(t))));
        }

        // pg defaults to all
        if (!p.Delete || !p.Insert || !p.Update || !p.Truncate)
        {
            // The list names only the enabled operations, in insert, update, delete, truncate
            // order; Insert and Update alone give PUBLISH = 'insert, update'.
            var options = new List<string>();
            if (p.Insert)
            {
                options.Add("insert");
            }
            if (p.Update)
            {
                options.Add("update");
            }
            if (p.Delete)
            {
                options.Add("delete");
            }
            if (p.Truncate)
            {
                options.Add("truncate");
            }

            sql.Add("    WITH ( PUBLISH = '" + string.Join(", ", options) + "' )");
        }

        sql[^1] += ";";

        return string.Join(Environment.NewLine, sql);
    }
}
