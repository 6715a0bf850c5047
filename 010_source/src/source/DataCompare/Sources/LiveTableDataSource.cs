/*
 * Reads a PostgreSQL table or view as a comparison source. OpenReader runs three statements in
 * turn on one connection: the column list from information_schema, the planner's row estimate, and
 * then the data SELECT, whose reader keeps the connection open for the caller. The first two
 * finish and dispose their readers before the SELECT starts, because an Npgsql connection serves
 * one open reader at a time. GetColumns and GetSuggestedKeys open short-lived connections of their
 * own and close them before returning.
 */
using DatabaseObjects;
using Npgsql;

namespace DataCompare.Sources;

/// <summary>
/// Data source for live PostgreSQL tables and views
/// </summary>
public class LiveTableDataSource : IDataSource
{
    private readonly string _connectionString;
    private readonly string _schemaName;
    private readonly string _tableName;
    private readonly bool _isView;

    public LiveTableDataSource(string connectionString, string schemaName, string tableName, bool isView = false)
    {
        _connectionString = connectionString;
        _schemaName = schemaName;
        _tableName = tableName;
        _isView = isView;
    }

    /// <summary>
    /// The view flag only changes the reported type, and reading works the same way for tables and
    /// views.
    /// </summary>
    public DataSourceType SourceType => _isView ? DataSourceType.LiveView : DataSourceType.LiveTable;
    public string DisplayName => $"{_schemaName}.{_tableName}";

    public SourceDataReaderInfo OpenReader(DataReadOptions options)
    {
        var connection = new NpgsqlConnection(_connectionString);
        connection.Open();

        try
        {
            // Get column info first
            var columns = GetColumnsInternal(connection);

            // Build column list for SELECT (excluding excluded columns)
            var selectColumns = BuildSelectColumns(columns, options);

            // Build ORDER BY
            var orderBy = BuildOrderBy(options.KeyColumns);

            // Build query
            var sql = $"SELECT {selectColumns} FROM {QuoteIdentifier(_schemaName)}.{QuoteIdentifier(_tableName)}";
            
            // The LIMIT applies after the ordering, so MaxRows keeps the first rows in key order.
            if (!string.IsNullOrEmpty(orderBy))
                sql += $" ORDER BY {orderBy}";
            
            if (options.MaxRows > 0)
                sql += $" LIMIT {options.MaxRows}";

            // The estimate is fetched before ExecuteReader because the connection is busy once the
            // data reader is open.
            var estimatedRowCount = GetEstimatedRowCount(connection);

            var command = new NpgsqlCommand(sql, connection);
            // CloseConnection closes the connection when the reader closes, and the connection is
            // also passed back as UnderlyingResource.
            var reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

            // Build output columns (excludes excluded ones)
            var outputColumns = new List<ColumnInfo>();
            // Output columns come from the running reader. They therefore follow the SELECT order,
            // with any re-added key columns first, and carry the driver's type names and CLR
            // types.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                outputColumns.Add(new ColumnInfo
                {
                    Name = reader.GetName(i),
                    DataType = reader.GetDataTypeName(i),
                    ClrType = reader.GetFieldType(i),
                    Ordinal = i
                });
            }

            return new SourceDataReaderInfo
            {
                Reader = reader,
                Columns = outputColumns,
                EstimatedRowCount = estimatedRowCount,
                UnderlyingResource = connection // Transfer ownership
            };
        }
        catch
        {
            // Until the info is returned, the connection belongs to this method, so any failure
            // disposes it before the exception is rethrown.
            connection.Dispose();
            throw;
        }
    }

    public List<ColumnInfo> GetColumns()
    {
        using var connection = new NpgsqlConnection(_connectionString);
        connection.Open();
        return GetColumnsInternal(connection);
    }

    /// <summary>
    /// Reads each column's name, declared type and nullability in table order. Positions in
    /// information_schema are 1-based, so ordinal_position 1 becomes Ordinal 0. ClrType keeps its
    /// default of object. A relation that matches no rows here yields an empty list.
    /// </summary>
    private List<ColumnInfo> GetColumnsInternal(NpgsqlConnection connection)
    {
        var columns = new List<ColumnInfo>();

        using var command = new NpgsqlCommand(@"
            SELECT column_name, data_type, is_nullable, ordinal_position
            FROM information_schema.columns
            WHERE table_schema = @schema AND table_name = @table
            ORDER BY ordinal_position", connection);

        command.Parameters.AddWithValue("schema", _schemaName);
        command.Parameters.AddWithValue("table", _tableName);

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            columns.Add(new ColumnInfo
            {
                Name = reader.GetString(0),
                DataType = reader.GetString(1),
                IsNullable = reader.GetString(2) == "YES",
                Ordinal = reader.GetInt32(3) - 1
            });
        }

        return columns;
    }

    /// <summary>
    /// Returns the primary key first if there is one, then every other unique index. Each key lists
    /// its columns in index definition order, taken from array_position in indkey. Both queries
    /// filter on schema and relation name passed as parameters.
    /// </summary>
    public List<SuggestedKey> GetSuggestedKeys()
    {
        var keys = new List<SuggestedKey>();

        using var connection = new NpgsqlConnection(_connectionString);
        connection.Open();

        // Get primary key
        using (var command = new NpgsqlCommand(@"
            SELECT a.attname
            FROM pg_index i
            JOIN pg_attribute a ON a.attrelid = i.indrelid AND a.attnum = ANY(i.indkey)
            JOIN pg_class c ON c.oid = i.indrelid
            JOIN pg_namespace n ON n.oid = c.relnamespace
            WHERE n.nspname = @schema AND c.relname = @table AND i.indisprimary
            ORDER BY array_position(i.indkey, a.attnum)", connection))
        {
            command.Parameters.AddWithValue("schema", _schemaName);
            command.Parameters.AddWithValue("table", _tableName);

            var pkColumns = new List<string>();
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                pkColumns.Add(reader.GetString(0));
            }

            if (pkColumns.Count > 0)
            {
                keys.Add(new SuggestedKey
                {
                    Name = "Primary Key",
                    Columns = pkColumns,
                    IsPrimaryKey = true,
                    IsUnique = true
                });
            }
        }

        // Get unique indexes
        using (var command = new NpgsqlCommand(@"
            SELECT i.relname, array_agg(a.attname ORDER BY array_position(ix.indkey, a.attnum))
            FROM pg_index ix
            JOIN pg_class i ON i.oid = ix.indexrelid
            JOIN pg_class c ON c.oid = ix.indrelid
            JOIN pg_namespace n ON n.oid = c.relnamespace
            JOIN pg_attribute a ON a.attrelid = c.oid AND a.attnum = ANY(ix.indkey)
            WHERE n.nspname = @schema AND c.relname = @table 
              AND ix.indisunique AND NOT ix.indisprimary
            GROUP BY i.relname", connection))
        {
            command.Parameters.AddWithValue("schema", _schemaName);
            command.Parameters.AddWithValue("table", _tableName);

            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var indexName = reader.GetString(0);
                // array_agg yields one text array per index, which is read directly as string[].
                var columns = reader.GetFieldValue<string[]>(1);

                keys.Add(new SuggestedKey
                {
                    Name = indexName,
                    Columns = columns.ToList(),
                    IsPrimaryKey = false,
                    IsUnique = true
                });
            }
        }

        return keys;
    }

    /// <summary>
    /// reltuples is the planner estimate PostgreSQL stores, not an exact count. When no relation
    /// matches, ExecuteScalar returns null and the method returns -1 for unknown.
    /// </summary>
    private long GetEstimatedRowCount(NpgsqlConnection connection)
    {
        using var command = new NpgsqlCommand(@"
            SELECT reltuples::bigint
            FROM pg_class c
            JOIN pg_namespace n ON n.oid = c.relnamespace
            WHERE n.nspname = @schema AND c.relname = @table", connection);

        command.Parameters.AddWithValue("schema", _schemaName);
        command.Parameters.AddWithValue("table", _tableName);

        var result = command.ExecuteScalar();
        return result != null ? Convert.ToInt64(result) : -1;
    }

    /// <summary>
    /// Filters the table's columns by the include list and then the exclude list, ignoring case. It
    /// re-adds at the front any key column that was dropped, then quotes each name. Example:
    /// columns id, name, ts with exclude [ts] and keys [id] give "id", "name". Excluding id as well
    /// gives the same result, because the key is restored.
    /// </summary>
    private string BuildSelectColumns(List<ColumnInfo> allColumns, DataReadOptions options)
    {
        var columns = allColumns.Select(c => c.Name).ToList();

        // Apply include filter
        if (options.IncludeColumns.Count > 0)
        {
            columns = columns.Where(c => options.IncludeColumns.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        // Apply exclude filter
        if (options.ExcludeColumns.Count > 0)
        {
            columns = columns.Where(c => !options.ExcludeColumns.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        // Ensure key columns are included
        foreach (var key in options.KeyColumns)
        {
            if (!columns.Contains(key, StringComparer.OrdinalIgnoreCase))
            {
                columns.Insert(0, key);
            }
        }

        return string.Join(", ", columns.Select(QuoteIdentifier));
    }

    /// <summary>
    /// Returns an empty string when there are no keys, so the caller leaves out ORDER BY. Otherwise
    /// each key sorts ascending with nulls first.
    /// </summary>
    private string BuildOrderBy(List<string> keyColumns)
    {
        if (keyColumns.Count == 0)
            return "";

        return string.Join(", ", keyColumns.Select(c => $"{QuoteIdentifier(c)} NULLS FIRST"));
    }

    /// <summary>
    /// Doubles embedded quotes, so my"tab becomes "my""tab". Quoted names are matched with their
    /// exact case.
    /// </summary>
    private static string QuoteIdentifier(string identifier)
    {
        return "\"" + identifier.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Each reader's connection is released through its SourceDataReaderInfo, so nothing is held
    /// here.
    /// </summary>
    public void Dispose()
    {
        // Connection disposed by reader
    }
}
