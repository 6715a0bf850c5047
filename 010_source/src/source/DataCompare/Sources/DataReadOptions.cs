namespace DataCompare.Sources;

/// <summary>
/// Options for reading data from a source
/// </summary>
public class DataReadOptions
{
    /// <summary>
    /// An empty include list means all columns.
    /// </summary>
    public List<string> IncludeColumns { get; set; } = new();
    public List<string> ExcludeColumns { get; set; } = new();
    public List<string> KeyColumns { get; set; } = new();
    /// <summary>
    /// Negative values are also unlimited; only a positive value sets a cap.
    /// </summary>
    public int MaxRows { get; set; } = 0; // 0 = unlimited
}
