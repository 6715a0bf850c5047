/*
 * Writes CREATE COLLATION as plain text: the name, then LOCALE from LcCollate with single quotes
 * doubled, and PROVIDER = icu when the provider is not DATABASE.
 */
using System;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateCollationSqlWriter
{
    public static string Write(ICollation c)
    {
        var sql = "CREATE COLLATION " + NameUtils.GetName(c) + " (" + Environment.NewLine +
                  "    LOCALE = '" + c.LcCollate?.Replace("'", "''") + "'";
        if (c.CollationProviderValue != CollationProvider.DATABASE && c.CollationProviderValue != CollationProvider.DATABASE)
        {
            sql += " , PROVIDER = icu";
        }
        return sql + " );";
    }
}
