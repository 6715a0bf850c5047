/*
 * Produces CREATE INDEX text directly as strings: a header line, an ON line with an optional
 * access method, the column list, and optional INCLUDE, TABLESPACE and WHERE lines, each indented
 * on its own line. The semicolon goes on the last of these lines. A COMMENT ON INDEX statement
 * follows after a blank line when the index has a comment. IndexCol formats both key columns and
 * included columns.
 */
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateIndexSqlWriter
{
    public static string Write(IIndex index, ScriptingOptions? options)
    {
        options ??= new ScriptingOptions();
        
        var sql = new List<string>
        {
            "CREATE " + (index.IsUnique ? "UNIQUE " : "") + "INDEX " + NameUtils.GetName(index.Name),
        };
        
        var tableNameString = "ON " + NameUtils.GetName(index.SchemaName) + "." + NameUtils.GetName(index.TableName);
        // btree is PostgreSQL's default access method, so USING is written only for other methods.
        if (index.AccessMethod != "btree")
        {
            tableNameString += " USING " + index.AccessMethod;
        }
        sql.Add("    " + tableNameString);

        sql.Add("    ( " + string.Join(" , ", index.Columns.Select(IndexCol)) + " )");

        if (index.IncludedColumns != null && index.IncludedColumns.Count > 0)
        {
            sql.Add("    INCLUDE ( " + string.Join(" , ", index.IncludedColumns.Select(IndexCol)) + " )");
        }
        
        // The tablespace is omitted when the options ignore tablespaces, when it is blank, or when
        // it is pg_default in any letter case.
        if (!options.IgnoreTablespace && !string.IsNullOrWhiteSpace(index.Tablespace) &&
            !string.Equals(index.Tablespace, "pg_default", StringComparison.OrdinalIgnoreCase))
        {
            sql.Add("    TABLESPACE " + index.Tablespace);
        }

        if (!string.IsNullOrWhiteSpace(index.Predicate))
        {
            sql.Add("    WHERE " + index.Predicate);
        }
        // The statement is terminated before the comment is added, so the comment stays a separate
        // statement.
        sql[sql.Count - 1] += ";";

        if (!string.IsNullOrWhiteSpace(index.Comment))
        {
            sql.Add("");
            sql.Add("COMMENT ON INDEX " + NameUtils.GetName(index.SchemaName) + "." + NameUtils.GetName(index.Name) + " IS '" + index.Comment.Replace("'", "''") + "' ;");
        }

        return string.Join(Environment.NewLine, sql);
    }

    private static string IndexCol(IColumnName c)
    {
        string s;
        if (c.IsExpression)
        {
            s = "( " + c.Expression + " )";
        }
        else
        {
            s = NameUtils.GetName(c.Name);
            if (!string.IsNullOrWhiteSpace(c.OperatorClassName))
            {
                s += " " + NameUtils.GetName(c.OperatorClassName);
            }
        }

        if (c.IsDescending)
        {
            s += " DESC";
        }

        // This is written only when the null order differs from the default (NULLS LAST for
        // ascending, NULLS FIRST for descending); descending with NullsFirst false gives 'DESC
        // NULLS LAST'.
        if (c.NullsFirst != c.IsDescending)
        {
            s += c.NullsFirst ? " NULLS FIRST" : " NULLS LAST";
        }

        return s;
    }
}
