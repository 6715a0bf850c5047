namespace DataCompare.Sources;

/// <summary>
/// Information about a column in a data source
/// </summary>
public class ColumnInfo
{
    public string Name { get; set; } = "";
    public string DataType { get; set; } = "";
    /// <summary>
    /// This stays object when no CLR type is known, as for live table column lookups.
    /// </summary>
    public Type ClrType { get; set; } = typeof(object);
    public bool IsNullable { get; set; } = true;
    public int Ordinal { get; set; }
}
