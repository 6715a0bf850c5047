/*
 * Describes a column data type: its name, its length values, its fixed-length and serial checks,
 * its collation, and its timestamp and timezone flags.
 */
using DatabaseObjects;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface IDataType
    {
        string Name { get; }
        int[] Length { get; }
        bool IsFixedLength { get; }
        bool IsSerial();
        ICollation Collation { get; }

        bool IsTimeStampable { get; set; }
        bool WithTimezone { get; set; }
        bool HasLength { get; set; }
    }
}
