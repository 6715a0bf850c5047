/*
 * Writes one ALTER TABLE statement that drops each named constraint on its own indented line, with
 * the lines joined by Environment.NewLine.
 */
namespace Scripting.Statements.Alter.Table
{
    public static class DropConstraintSqlWriter
    {
        public static string? Write(
            string schema,
            string name,
            IList<string> constraintNames)
        {
            // Null or empty input returns null, so no statement text is produced.
            if (constraintNames == null || constraintNames.Count == 0)
                return null;

            var lines = new List<string>
            {
                "ALTER TABLE " + NameUtils.GetName(schema, name)
            };

            // Lines are separated by a comma with no space before it, and the last line ends with
            // ";". Constraints pk and uq give DROP CONSTRAINT pk, followed by DROP CONSTRAINT uq;.
            for (int i = 0; i < constraintNames.Count; i++)
            {
                lines.Add(
                    "    DROP CONSTRAINT "
                    + NameUtils.GetName(constraintNames[i])
                    + (i < constraintNames.Count - 1 ? "," : ";"));
            }

            return string.Join(Environment.NewLine, lines);
        }
    }
}
