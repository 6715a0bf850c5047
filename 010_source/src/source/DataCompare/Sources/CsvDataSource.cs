/*
 * Presents a delimited text file as a comparison source and opens CsvDataReader instances over it.
 * GetColumns reads only the header, or the first record when there is no header, to name the
 * columns. OpenReader passes that list to a new reader and reports the columns in the order the
 * reader exposes them. Each call opens the file anew, so nothing stays open between calls.
 */
using System.Data;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;

namespace DataCompare.Sources;

/// <summary>
/// Data source for CSV files
/// </summary>
public class CsvDataSource : IDataSource
{
    private readonly string _filePath;
    private readonly string _delimiter;
    private readonly bool _hasHeaderRow;

    public CsvDataSource(string filePath, string delimiter = ",", bool hasHeaderRow = true)
    {
        _filePath = filePath;
        _delimiter = delimiter;
        _hasHeaderRow = hasHeaderRow;
    }

    public DataSourceType SourceType => DataSourceType.CsvFile;
    public string DisplayName => Path.GetFileName(_filePath);

    public SourceDataReaderInfo OpenReader(DataReadOptions options)
    {
        var columns = GetColumns();
        // Output columns are matched back to their ColumnInfo by name without regard to case. When
        // header names differ only in case, the first one is reported.
        var reader = new CsvDataReader(_filePath, _delimiter, _hasHeaderRow, columns, options);

        // Report the columns in the set and order the reader maps them
        var outputColumns = Enumerable.Range(0, reader.FieldCount)
            .Select(i => columns.First(c => string.Equals(c.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase)))
            .ToList();

        // The row count stays -1 because the file is never counted.
        return new SourceDataReaderInfo
        {
            Reader = reader,
            Columns = outputColumns,
            EstimatedRowCount = -1 // Unknown for CSV
        };
    }

    public List<ColumnInfo> GetColumns()
    {
        var columns = new List<ColumnInfo>();

        using var reader = new StreamReader(_filePath);
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = _delimiter,
            HasHeaderRecord = _hasHeaderRow
        };

        using var csv = new CsvReader(reader, config);
        // Read loads the first record. With a header that record is the header. Without one it is
        // the first data row, and its field count sets how many columns exist.
        csv.Read();

        if (_hasHeaderRow)
        {
            csv.ReadHeader();
            var headers = csv.HeaderRecord;
            if (headers != null)
            {
                for (int i = 0; i < headers.Length; i++)
                {
                    columns.Add(new ColumnInfo
                    {
                        Name = headers[i],
                        DataType = "text", // CSV is untyped
                        ClrType = typeof(string),
                        Ordinal = i
                    });
                }
            }
        }
        else
        {
            // Read first row to determine column count
            var firstRow = csv.Parser.Record;
            if (firstRow != null)
            {
                for (int i = 0; i < firstRow.Length; i++)
                {
                    // Headerless columns are named Column1, Column2 and so on from their 1-based
                    // position.
                    columns.Add(new ColumnInfo
                    {
                        Name = $"Column{i + 1}",
                        DataType = "text",
                        ClrType = typeof(string),
                        Ordinal = i
                    });
                }
            }
        }

        return columns;
    }

    public List<SuggestedKey> GetSuggestedKeys()
    {
        // CSV files don't have key information
        return new List<SuggestedKey>();
    }

    /// <summary>
    /// No file handle is held here, because each reader owns and closes its own stream.
    /// </summary>
    public void Dispose()
    {
        // Nothing to dispose at the factory level
    }
}
