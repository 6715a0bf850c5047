/*
 * Writes a CREATE EVENT TRIGGER statement over three lines, with the event name and function name
 * inserted as given and the function called with no arguments.
 */
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public static class CreateEventTriggerSqlWriter
{
    public static string Write(IEventTrigger e)
    {
        string sql = "CREATE EVENT TRIGGER " + NameUtils.GetName(e) + Environment.NewLine + "    ON " + e.EventName + Environment.NewLine + "    EXECUTE PROCEDURE " + e.FunctionName + " ( );";
        return sql;
    }
}
