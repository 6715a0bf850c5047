/*
 * Gives each test its own database on the test server. The constructor creates it under a random
 * name and runs the optional setup SQL. Open hands out connections the caller must dispose.
 * Dispose drops the database, ending any sessions still attached.
 */
using Npgsql;

namespace Tests;

// A database made for one test on the server that PGCOMPARE_TEST_CONNECTION names; dropped on Dispose.
public sealed class PgTestDatabase : IDisposable
{
    public static string ServerConnectionString =>
        Environment.GetEnvironmentVariable("PGCOMPARE_TEST_CONNECTION")
        ?? "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

    public string Name { get; }
    public string ConnectionString { get; }

    public PgTestDatabase(string setupSql = null)
    {
        // Twelve lowercase hex digits of a GUID keep names distinct between tests and valid as
        // unquoted identifiers.
        Name = "pgc_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        Execute(ServerConnectionString, $"CREATE DATABASE {Name}");
        // Pooling is off so a disposed connection really closes instead of staying idle in a pool
        // on this database.
        ConnectionString = new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = Name, Pooling = false }.ConnectionString;
        if (!string.IsNullOrEmpty(setupSql))
        {
            Execute(ConnectionString, setupSql);
        }
    }

    public NpgsqlConnection Open()
    {
        var connection = new NpgsqlConnection(ConnectionString);
        connection.Open();
        return connection;
    }

    public void Execute(string sql) => Execute(ConnectionString, sql);

    public static void Execute(string connectionString, string sql)
    {
        using var connection = new NpgsqlConnection(connectionString);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    public void Dispose()
    {
        Execute(ServerConnectionString, $"DROP DATABASE IF EXISTS {Name} WITH (FORCE)");
    }
}
