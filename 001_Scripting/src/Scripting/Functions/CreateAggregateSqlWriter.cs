/*
 * Builds a CREATE AGGREGATE statement from the aggregate's argument type, state function and state
 * type, each schema-qualified through NameUtils. Unless the options ask to ignore owners, it then
 * adds an ALTER AGGREGATE ... OWNER TO statement. A null options argument is replaced with
 * defaults.
 */
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateAggregateSqlWriter
{
    public static string Write(IAggregate a, ScriptingOptions options)
    {
        options ??= new ScriptingOptions();
        
        // With no argument type name, the signature is written as ( * ), the PostgreSQL form for
        // an aggregate that takes no arguments.
        string argType = !string.IsNullOrWhiteSpace(a.ArgTypeName)
            ? NameUtils.GetDatatypeName(new DatabaseObjectName {Name = a.ArgTypeName, SchemaName = a.ArgTypeSchema})
            : "*";
        string aggName = NameUtils.GetName(a);
        string sFunc = NameUtils.GetDatatypeName(new DatabaseObjectName {Name = a.SFuncName, SchemaName = a.SFuncSchema});
        string sType = NameUtils.GetDatatypeName(new DatabaseObjectName {Name = a.STypeName, SchemaName = a.STypeSchema});

        var sql = "CREATE AGGREGATE " + aggName + " ( " + argType + " ) ( " + "SFUNC = " + sFunc + " , " + "STYPE = " + sType + " " + ");";
        if (!options.IgnoreOwner)
        {
            sql += Environment.NewLine + Environment.NewLine + "ALTER AGGREGATE " + aggName + " ( " + argType + " ) OWNER TO " + a.Owner + ";";
        }

        return sql;
    }
}
