namespace DataCompare.Sources;

/// <summary>
/// Suggested key columns for comparison
/// </summary>
public class SuggestedKey
{
    public string Name { get; set; } = "";
    /// <summary>
    /// Column names are in key order; a primary key is also marked IsUnique.
    /// </summary>
    public List<string> Columns { get; set; } = new();
    public bool IsPrimaryKey { get; set; }
    public bool IsUnique { get; set; }
}
