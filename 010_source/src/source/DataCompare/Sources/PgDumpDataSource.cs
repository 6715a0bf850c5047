/*
 * Presents one table inside a pg_dump file as a comparison source, identified by the dump's path,
 * a schema name and a table name.
 */
using DatabaseObjects;

namespace DataCompare.Sources;

/// <summary>
/// Data source for database objects parsed from pg_dump
/// </summary>
public class PgDumpDataSource : IDataSource
{
    private readonly string _dumpFilePath;
    private readonly string _tableName;
    private readonly string _schemaName;

    public PgDumpDataSource(string dumpFilePath, string schemaName, string tableName)
    {
        _dumpFilePath = dumpFilePath;
        _schemaName = schemaName;
        _tableName = tableName;
    }

    public DataSourceType SourceType => DataSourceType.PgDump;
    /// <summary>
    /// Shows schema.table followed by the dump's file name alone, without its directory.
    /// </summary>
    public string DisplayName => $"{_schemaName}.{_tableName} (from {Path.GetFileName(_dumpFilePath)})";

    public SourceDataReaderInfo OpenReader(DataReadOptions options)
    {
        throw new NotSupportedException(
            "pg_dump data source is not yet implemented. " +
            "This feature is planned for Phase 5 of data comparison development.");
    }

    public List<ColumnInfo> GetColumns()
    {
        throw new NotSupportedException(
            "pg_dump data source is not yet implemented. " +
            "This feature is planned for Phase 5 of data comparison development.");
    }

    public List<SuggestedKey> GetSuggestedKeys()
    {
        // Returns an empty list, so no key is suggested for tables from a dump.
        return new List<SuggestedKey>();
    }

    public void Dispose()
    {
    }
}
