namespace DataCompare.Sources;

/// <summary>
/// Type of data source
/// </summary>
public enum DataSourceType
{
    /// <summary>
    /// LiveTable and LiveView are both served by LiveTableDataSource and differ only in this value.
    /// </summary>
    LiveTable,
    LiveView,
    CustomQuery,
    CsvFile,
    PgDump
}

/// <summary>
/// Interface for data sources that can provide data for comparison
/// </summary>
public interface IDataSource : IDisposable
{
    /// <summary>
    /// Type of this data source
    /// </summary>
    DataSourceType SourceType { get; }
    
    /// <summary>
    /// Display name for the source (e.g., table name, file name)
    /// </summary>
    string DisplayName { get; }
    
    /// <summary>
    /// Opens a data reader for the source data
    /// </summary>
    /// <param name="options">Options for reading (excluded columns, key columns, etc.)</param>
    /// <returns>Data reader information including schema</returns>
    SourceDataReaderInfo OpenReader(DataReadOptions options);
    
    /// <summary>
    /// Gets the column schema without reading data
    /// </summary>
    List<ColumnInfo> GetColumns();
    
    /// <summary>
    /// Gets suggested key columns (e.g., primary key columns)
    /// </summary>
    List<SuggestedKey> GetSuggestedKeys();
}
