/*
 * Turns a DataSourceType and a DataSourceConfig into the matching IDataSource, checking that the
 * fields each type needs are present.
 */
using System;

namespace DataCompare.Sources;

/// <summary>
/// Factory for creating data sources
/// </summary>
public static class DataSourceFactory
{
    public static IDataSource Create(DataSourceType sourceType, DataSourceConfig config)
    {
        // A missing required field throws ArgumentException naming that field, and a missing
        // schema falls back to public. LiveTable and LiveView build the same class and differ only
        // in the isView flag, which changes the reported SourceType. Fields a type does not use
        // are ignored, and an undefined enum value throws.
        return sourceType switch
        {
            DataSourceType.LiveTable => new LiveTableDataSource(
                config.ConnectionString ?? throw new ArgumentException("ConnectionString required for LiveTable"),
                config.SchemaName ?? "public",
                config.TableName ?? throw new ArgumentException("TableName required for LiveTable"),
                isView: false),

            DataSourceType.LiveView => new LiveTableDataSource(
                config.ConnectionString ?? throw new ArgumentException("ConnectionString required for LiveView"),
                config.SchemaName ?? "public",
                config.TableName ?? throw new ArgumentException("TableName required for LiveView"),
                isView: true),

            DataSourceType.CustomQuery => new CustomQueryDataSource(
                config.ConnectionString ?? throw new ArgumentException("ConnectionString required for CustomQuery"),
                config.CustomQuery ?? throw new ArgumentException("CustomQuery required for CustomQuery source"),
                config.DisplayName),

            DataSourceType.CsvFile => new CsvDataSource(
                config.FilePath ?? throw new ArgumentException("FilePath required for CsvFile"),
                config.CsvDelimiter ?? ",",
                config.CsvHasHeaderRow),

            DataSourceType.PgDump => new PgDumpDataSource(
                config.FilePath ?? throw new ArgumentException("FilePath required for PgDump"),
                config.SchemaName ?? "public",
                config.TableName ?? throw new ArgumentException("TableName required for PgDump")),

            _ => throw new ArgumentException($"Unknown data source type: {sourceType}")
        };
    }
}
