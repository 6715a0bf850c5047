namespace DataCompare.Sources;

/// <summary>
/// Configuration for creating a data source
/// </summary>
public class DataSourceConfig
{
    /// <summary>
    /// Which fields are required depends on the source type, and DataSourceFactory throws
    /// ArgumentException for a missing one.
    /// </summary>
    public string? ConnectionString { get; set; }
    public string? SchemaName { get; set; }
    public string? TableName { get; set; }
    public string? CustomQuery { get; set; }
    public string? FilePath { get; set; }
    public string? DisplayName { get; set; }
    
    // CSV options
    public string CsvDelimiter { get; set; } = ",";
    public bool CsvHasHeaderRow { get; set; } = true;
}
