/*
 * Writes ALTER TYPE ... ADD VALUE with single quotes in the value doubled. A null value yields
 * empty quotes.
 */
namespace Scripting.Statements.Alter.Table
{
    // ALTER TYPE <enum> ADD VALUE '<value>';
    public static class AddEnumValueSqlWriter
    {
        public static string Write(string schema, string name, string value)
            => "ALTER TYPE " + NameUtils.GetName(schema, name)
             + " ADD VALUE '" + value?.Replace("'", "''") + "';";
    }
}
