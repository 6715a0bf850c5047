/*
 * Serves the rows of a delimited text file through IDataReader, with every value as a string. The
 * constructor chooses a mode. When key columns are given, it reads the whole file into memory,
 * sorts it and releases the file at once, and Read then walks that list. Otherwise it skips the
 * header and Read pulls each row straight from CsvHelper. In both modes a column mapping turns
 * output ordinals into file positions, and that mapping, not the file, fixes FieldCount, names and
 * ordinals.
 */
using System.Data;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using DatabaseObjects;

namespace DataCompare.Sources;

/// <summary>
/// IDataReader implementation that reads from a CSV file
/// </summary>
internal class CsvDataReader : IDataReader
{
    private readonly StreamReader _streamReader;
    private readonly CsvReader _csv;
    private readonly List<ColumnInfo> _columns;
    private readonly DataReadOptions _options;
    private readonly List<int> _columnMapping; // Maps output ordinal to CSV column index
    private List<string[]>? _sortedData; // Pre-loaded, sorted data when KeyColumns specified
    private int _currentRowIndex = -1;
    /// <summary>
    /// Holds the current row's fields in file order. It stays null until the first successful Read,
    /// and until then GetValue returns DBNull.
    /// </summary>
    private string[]? _currentRow;
    private bool _disposed;

    public CsvDataReader(
        string filePath,
        string delimiter,
        bool hasHeaderRow,
        List<ColumnInfo> columns,
        DataReadOptions options)
    {
        _columns = columns;
        _options = options;

        var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = delimiter,
            HasHeaderRecord = hasHeaderRow
        };

        _streamReader = new StreamReader(filePath);
        _csv = new CsvReader(_streamReader, csvConfig);

        // Build column mapping (excluding excluded columns)
        _columnMapping = BuildColumnMapping(columns, options);

        // Pre-load and sort data if key columns specified
        if (options.KeyColumns.Count > 0)
        {
            // The header is still unread at this point, so LoadAndSortData consumes it itself.
            // Afterwards the file handles are released because every row now lives in _sortedData.
            LoadAndSortData(hasHeaderRow);
            _csv.Dispose();
            _streamReader.Dispose();
            _disposed = true;
        }
        else if (hasHeaderRow)
        {
            // In streaming mode the header row is consumed here, so the first Read returns data
            // rather than column names.
            _csv.Read();
            _csv.ReadHeader();
        }
    }

    /// <summary>
    /// Keeps column indexes in file order and drops any column outside a non-empty include list or
    /// inside the exclude list, comparing names without regard to case. It then puts back each key
    /// column that was filtered out, inserting it at position 0. With keys A then B both excluded,
    /// the mapping begins B, A. Key names that match no column are ignored.
    /// </summary>
    private List<int> BuildColumnMapping(List<ColumnInfo> columns, DataReadOptions options)
    {
        var mapping = new List<int>();

        for (int i = 0; i < columns.Count; i++)
        {
            var col = columns[i];

            // Skip if not in include list (when include list specified)
            if (options.IncludeColumns.Count > 0 &&
                !options.IncludeColumns.Contains(col.Name, StringComparer.OrdinalIgnoreCase))
                continue;

            // Skip if in exclude list
            if (options.ExcludeColumns.Contains(col.Name, StringComparer.OrdinalIgnoreCase))
                continue;

            mapping.Add(i);
        }

        // If key columns are specified and not in mapping, add them at the start
        foreach (var keyCol in options.KeyColumns)
        {
            var idx = columns.FindIndex(c => c.Name.Equals(keyCol, StringComparison.OrdinalIgnoreCase));
            if (idx >= 0 && !mapping.Contains(idx))
            {
                mapping.Insert(0, idx);
            }
        }

        return mapping;
    }

    /// <summary>
    /// Reads up to MaxRows data rows, or all rows when MaxRows is 0, into arrays sized to each
    /// row's own field count, then sorts them by the key columns. The cap applies during reading,
    /// so with MaxRows 100 the result is the file's first 100 rows in key order, not the 100 lowest
    /// keys.
    /// </summary>
    private void LoadAndSortData(bool hasHeaderRow)
    {
        var allData = new List<string[]>();

        if (hasHeaderRow)
        {
            _csv.Read();
            _csv.ReadHeader();
        }

        while (_csv.Read())
        {
            var row = new string[_csv.Parser.Count];
            for (int i = 0; i < _csv.Parser.Count; i++)
            {
                row[i] = _csv.GetField(i) ?? string.Empty;
            }
            allData.Add(row);

            if (_options.MaxRows > 0 && allData.Count >= _options.MaxRows)
                break;
        }

        // Sort by key columns
        if (_options.KeyColumns.Count > 0)
        {
            // Key positions come from the full column list, not the output mapping, because the
            // stored rows keep the file's column layout.
            var keyIndices = _options.KeyColumns
                .Select(k => _columns.FindIndex(c => c.Name.Equals(k, StringComparison.OrdinalIgnoreCase)))
                .Where(i => i >= 0)
                .ToList();

            allData.Sort((a, b) =>
            {
                foreach (var idx in keyIndices)
                {
                    // Ordinal text comparison puts "10" before "9" and uppercase before lowercase.
                    // A later key only breaks ties left by earlier keys.
                    int cmp = string.Compare(a[idx], b[idx], StringComparison.Ordinal);
                    if (cmp != 0) return cmp;
                }
                return 0;
            });
        }

        _sortedData = allData;
    }

    public bool Read()
    {
        if (_sortedData != null)
        {
            _currentRowIndex++;
            if (_currentRowIndex < _sortedData.Count)
            {
                _currentRow = _sortedData[_currentRowIndex];
                return true;
            }
            return false;
        }

        // With MaxRows 2, the index becomes 0 and then 1 on the first two calls and 2 on the
        // third, which stops before the file is read again. With MaxRows 0 the short-circuit skips
        // the increment entirely.
        if ((_options.MaxRows <= 0 || ++_currentRowIndex < _options.MaxRows) && _csv.Read())
        {
            _currentRow = new string[_csv.Parser.Count];
            for (int i = 0; i < _csv.Parser.Count; i++)
            {
                _currentRow[i] = _csv.GetField(i) ?? string.Empty;
            }
            return true;
        }

        return false;
    }

    public int FieldCount => _columnMapping.Count;

    public string GetName(int i) => _columns[_columnMapping[i]].Name;

    /// <summary>
    /// Searches the mapped columns without regard to case and returns the output ordinal, not the
    /// file position. The first match wins, and an unknown name throws ArgumentException.
    /// </summary>
    public int GetOrdinal(string name)
    {
        for (int i = 0; i < _columnMapping.Count; i++)
        {
            if (_columns[_columnMapping[i]].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                return i;
        }
        throw new ArgumentException($"Column '{name}' not found");
    }

    /// <summary>
    /// Translates the output ordinal through the mapping. It returns DBNull when no row is loaded
    /// or when the current row is shorter than that file position, as happens with ragged lines.
    /// </summary>
    public object GetValue(int i)
    {
        int csvIndex = _columnMapping[i];
        if (_currentRow == null || csvIndex >= _currentRow.Length)
            return DBNull.Value;

        var value = _currentRow[csvIndex];
        return value == null ? DBNull.Value : value;
    }

    public string GetString(int i) => GetValue(i)?.ToString() ?? "";

    /// <summary>
    /// An empty field counts as null, so a blank cell and a missing trailing field both report true
    /// here.
    /// </summary>
    public bool IsDBNull(int i)
    {
        var val = GetValue(i);
        return val == DBNull.Value || val == null || (val is string s && string.IsNullOrEmpty(s));
    }

    public Type GetFieldType(int i) => typeof(string);

    public string GetDataTypeName(int i) => "text";

    public object this[int i] => GetValue(i);

    public object this[string name] => GetValue(GetOrdinal(name));

    public int Depth => 0;

    public bool IsClosed => _disposed;

    public int RecordsAffected => -1;

    public void Close() => Dispose();

    /// <summary>
    /// Releases the CsvHelper reader and the stream only once. The flag turns repeat calls and
    /// Close into no-ops, and in sorted mode the constructor has already set it.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            _csv?.Dispose();
            _streamReader?.Dispose();
            _disposed = true;
        }
    }

    // Unused IDataReader members
    public bool GetBoolean(int i) => throw new NotSupportedException();
    public byte GetByte(int i) => throw new NotSupportedException();
    public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
    public char GetChar(int i) => throw new NotSupportedException();
    public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
    public IDataReader GetData(int i) => throw new NotSupportedException();
    public DateTime GetDateTime(int i) => throw new NotSupportedException();
    public decimal GetDecimal(int i) => throw new NotSupportedException();
    public double GetDouble(int i) => throw new NotSupportedException();
    public float GetFloat(int i) => throw new NotSupportedException();
    public Guid GetGuid(int i) => throw new NotSupportedException();
    public short GetInt16(int i) => throw new NotSupportedException();
    public int GetInt32(int i) => throw new NotSupportedException();
    public long GetInt64(int i) => throw new NotSupportedException();
    public DataTable GetSchemaTable() => throw new NotSupportedException();
    public int GetValues(object[] values) => throw new NotSupportedException();
    public bool NextResult() => false;
}
