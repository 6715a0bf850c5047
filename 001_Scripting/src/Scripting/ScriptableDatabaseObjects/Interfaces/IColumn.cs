/*
 * Extends the shared column contract with settable flags for collation, arrays, length, precision,
 * scripting, primary key and serial.
 */
using Catalogs;
using DatabaseObjects;

namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    public interface IColumn : DatabaseObjects.IColumn
    {
        bool Collatable { get; set; }
        bool IsArray { get; set; }
        bool HasLength { get; set; }
        bool HasPrecision { get; set; }
        bool IsScriptable { get; set; }
        bool IsPrimaryKey { get; set; }
        bool IsSerial { get; set; }
    }
}
