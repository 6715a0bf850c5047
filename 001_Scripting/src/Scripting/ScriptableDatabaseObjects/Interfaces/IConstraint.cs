/*
 * Each constraint kind's value is the character code of its one-letter tag, so Check equals
 * (int)'c'.
 */
using Catalogs;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public enum ConstraintType
    {
        Check = (int)'c',
        ForeignKey = (int)'f',
        PrimaryKey = (int)'p',
        Unique = (int)'u',
        Trigger = (int)'t',
        Exclusion = (int)'x',
    }
}
