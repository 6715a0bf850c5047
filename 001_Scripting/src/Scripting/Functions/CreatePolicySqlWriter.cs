/*
 * Writes CREATE POLICY on the policy's table, adding AS RESTRICTIVE for non-permissive policies
 * and optional FOR, TO, USING and WITH CHECK lines. The terminator goes on whichever line comes
 * last.
 */
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreatePolicySqlWriter
{
    public static string Write(IPolicy p)
    {
        var sql = new List<string>();
        sql.Add("CREATE POLICY " + p.Name + " ON " + NameUtils.GetName(p.Table) + (p.Permissive ? "" : " AS RESTRICTIVE"));

        // ALL is the default command, so only other commands get a FOR line.
        if (p.ForCommand != CommandType.ALL)
        {
            sql.Add("    FOR " + p.ForCommand.ToString());
        }

        // The TO line is left out when the only role is PUBLIC; Count is tested first, so an empty
        // list never reaches the index.
        if (p.ToRoles.Count != 1 || p.ToRoles[0].Name != "PUBLIC")
        {
            sql.Add("    TO " + string.Join(" , ", p.ToRoles.Select(r => NameUtils.GetName(r))));
        }

        if (!string.IsNullOrEmpty(p.Using))
        {
            sql.Add("    USING ( " + p.Using + " )");
        }

        if (!string.IsNullOrEmpty(p.Check))
        {
            sql.Add("    WITH CHECK ( " + p.Check + " )");
        }

        sql[^1] += ";";

        return string.Join(Environment.NewLine, sql);
    }
}
