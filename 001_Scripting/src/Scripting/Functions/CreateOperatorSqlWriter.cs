/*
 * Writes a multi-line CREATE OPERATOR statement from the operator's function, argument types,
 * related operators, estimator functions and HASHES/MERGES flags. Every attribute after FUNCTION
 * is collected with a leading comma, and each attribute goes on its own indented line. The closing
 * parenthesis and semicolon are attached to the last line.
 */
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateOperatorSqlWriter
{
    public static string Write(IOperator o)
    {
        // The name is schema-qualified only when a schema is set, and it is not passed through
        // NameUtils.
        var opName = string.IsNullOrWhiteSpace(o.SchemaName) ? o.Name : o.SchemaName + "." + o.Name;

        var attrs = new List<string> { "FUNCTION = " + o.Function.Name };

        if (o.LeftType != null)
        {
            attrs.Add(", LEFTARG = " + NameUtils.GetDatatypeCommonName(o.LeftType.Name));
        }

        if (o.RightType != null)
        {
            attrs.Add(", RIGHTARG = " + NameUtils.GetDatatypeCommonName(o.RightType.Name));
        }

        if (o.Commutator != null)
        {
            attrs.Add(", COMMUTATOR = " + o.Commutator.Name);
        }

        if (o.Negator != null)
        {
            attrs.Add(", NEGATOR = " + o.Negator.Name);
        }

        if (o.Restrict != null)
        {
            attrs.Add(", RESTRICT = " + o.Restrict.Name);
        }

        if (o.Join != null)
        {
            attrs.Add(", JOIN = " + o.Join.Name);
        }

        if (o.Hashes)
        {
            attrs.Add(", HASHES");
        }

        if (o.Merges)
        {
            attrs.Add(", MERGES");
        }

        var sql = new List<string> { "CREATE OPERATOR " + opName + " (" };

        foreach (var attr in attrs)
        {
            sql.Add("    " + attr);
        }

        // FUNCTION is always in the list, so a last line always exists; with only a commutator
        // set, the output ends with '    , COMMUTATOR = x );'.
        sql[^1] += " " + ");";

        return string.Join(Environment.NewLine, sql);
    }
}
