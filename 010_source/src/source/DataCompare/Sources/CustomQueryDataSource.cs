/*
 * Runs an arbitrary PostgreSQL query as a comparison source by embedding it as a subquery.
 * OpenReader wraps the query with column filtering, key ordering and a row limit. It returns a
 * reader that closes its connection, along with that connection for disposal. Column filtering
 * needs the query's column names, so it first calls GetColumns, which runs the query with LIMIT 0
 * on a separate connection to read only the schema.
 */
using DatabaseObjects;
using Npgsql;

namespace DataCompare.Sources;

/// <summary>
/// Data source that executes a custom SQL query
/// </summary>
public class CustomQueryDataSource : IDataSource
{
    private readonly string _connectionString;
    private readonly string _query;
    private readonly string _displayName;

    public CustomQueryDataSource(string connectionString, string query, string? displayName = null)
    {
        _connectionString = connectionString;
        // Surrounding whitespace and trailing semicolons are removed because the text is placed
        // inside parentheses as a subquery, where a statement terminator is a syntax error.
        _query = query.Trim().TrimEnd(';');
        // The display name is built from the query as given, not from the trimmed form.
        _displayName = displayName ?? TruncateQuery(query, 50);
    }

    public DataSourceType SourceType => DataSourceType.CustomQuery;
    public string DisplayName => _displayName;

    public SourceDataReaderInfo OpenReader(DataReadOptions options)
    {
        var connection = new NpgsqlConnection(_connectionString);
        connection.Open();

        try
        {
            var wrappedQuery = BuildWrappedQuery(options);

            // CommandTimeout is in seconds, so the query may run up to five minutes before Npgsql
            // aborts it.
            var command = new NpgsqlCommand(wrappedQuery, connection)
            {
                CommandTimeout = 300
            };

            // CloseConnection ties the connection's lifetime to the reader. The connection is also
            // returned as UnderlyingResource, so disposing SourceDataReaderInfo releases both.
            var reader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

            // Build column info from reader schema
            var columns = new List<ColumnInfo>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                columns.Add(new ColumnInfo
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
                Columns = columns,
                EstimatedRowCount = -1, // Unknown for custom queries
                UnderlyingResource = connection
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

        // Execute query with LIMIT 0 to get schema without data
        var sql = $"SELECT * FROM ({_query}) AS _q LIMIT 0";
        using var command = new NpgsqlCommand(sql, connection);
        // SchemaOnly together with LIMIT 0 returns column metadata without fetching rows.
        // Nullability defaults to true when the driver cannot tell.
        using var reader = command.ExecuteReader(System.Data.CommandBehavior.SchemaOnly);

        var columns = new List<ColumnInfo>();
        var schemaTable = reader.GetColumnSchema();

        for (int i = 0; i < schemaTable.Count; i++)
        {
            var col = schemaTable[i];
            columns.Add(new ColumnInfo
            {
                Name = col.ColumnName,
                DataType = col.DataTypeName ?? "unknown",
                ClrType = col.DataType ?? typeof(object),
                IsNullable = col.AllowDBNull ?? true,
                Ordinal = i
            });
        }

        return columns;
    }

    public List<SuggestedKey> GetSuggestedKeys()
    {
        // Can't easily determine keys from arbitrary query
        return new List<SuggestedKey>();
    }

    /// <summary>
    /// Example: the query select * from t, with keys [id], MaxRows 10 and no filters, gives SELECT
    /// * FROM (select * from t) AS _data_source ORDER BY "id" NULLS FIRST LIMIT 10. Filters replace
    /// * with a quoted column list. A key missing from that list is inserted at its front, so
    /// several missing keys end up in reverse order.
    /// </summary>
    private string BuildWrappedQuery(DataReadOptions options)
    {
        // Wrap query to allow column filtering and sorting
        // If specific columns requested, wrap to select only those
        string selectCols = "*";
        if (options.IncludeColumns.Count > 0 || options.ExcludeColumns.Count > 0)
        {
            // Need to get column list to filter
            var allColumns = GetColumns().Select(c => c.Name).ToList();

            // Apply filters
            var filteredColumns = allColumns;
            if (options.IncludeColumns.Count > 0)
            {
                filteredColumns = filteredColumns
                    .Where(c => options.IncludeColumns.Contains(c, StringComparer.OrdinalIgnoreCase))
                    .ToList();
            }
            if (options.ExcludeColumns.Count > 0)
            {
                filteredColumns = filteredColumns
                    .Where(c => !options.ExcludeColumns.Contains(c, StringComparer.OrdinalIgnoreCase))
                    .ToList();
            }

            // Ensure key columns are included
            foreach (var key in options.KeyColumns)
            {
                if (!filteredColumns.Contains(key, StringComparer.OrdinalIgnoreCase))
                {
                    filteredColumns.Insert(0, key);
                }
            }

            selectCols = string.Join(", ", filteredColumns.Select(QuoteIdentifier));
        }

        var sql = $"SELECT {selectCols} FROM ({_query}) AS _data_source";

        // Add ORDER BY
        if (options.KeyColumns.Count > 0)
        {
            // NULLS FIRST places null key values before all other values of that key.
            var orderBy = string.Join(", ", options.KeyColumns.Select(c =>
                $"{QuoteIdentifier(c)} NULLS FIRST"));
            sql += $" ORDER BY {orderBy}";
        }

        // Add LIMIT
        if (options.MaxRows > 0)
        {
            sql += $" LIMIT {options.MaxRows}";
        }

        return sql;
    }

    /// <summary>
    /// Wraps a name in double quotes and doubles any embedded quotes, so a"b becomes "a""b". A
    /// quoted name keeps its exact case in PostgreSQL.
    /// </summary>
    private static string QuoteIdentifier(string identifier)
    {
        return "\"" + identifier.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Turns line breaks into spaces and collapses runs of spaces to one. Text longer than
    /// maxLength keeps maxLength - 3 characters plus three dots, so a limit of 50 yields 47
    /// characters followed by "...".
    /// </summary>
    private static string TruncateQuery(string query, int maxLength)
    {
        // Remove newlines and extra spaces
        var clean = query.Replace("\r", " ").Replace("\n", " ");
        while (clean.Contains("  "))
            clean = clean.Replace("  ", " ");
        clean = clean.Trim();

        if (clean.Length <= maxLength)
            return clean;

        return clean.Substring(0, maxLength - 3) + "...";
    }

    /// <summary>
    /// Connections are created per call and owned by the returned reader info, so the source itself
    /// holds nothing.
    /// </summary>
    public void Dispose()
    {
        // Nothing to dispose at factory level
    }
}
