/*
 * Turns a user-supplied string into one of five source kinds and gives each a short display name:
 * a live PostgreSQL connection, a JSON snapshot file, a single SQL file, a folder of SQL files, or
 * a file at a git revision. DataSource.Parse chooses the kind by testing the input in a fixed
 * order, and it may consult an EnvironmentManager to turn saved environment names into connection
 * URIs. File and folder sources resolve to absolute paths and check that they exist in their
 * constructors. Database sources expand $VAR and ${VAR} references when constructed and build an
 * Npgsql connection builder on demand. Folder and git sources read their SQL text asynchronously
 * when asked.
 */
using Npgsql;
using System.Diagnostics;

namespace GalteVel.Infrastructure;

/// <summary>
/// Represents the different types of data sources that can be used for comparison
/// </summary>
public abstract class DataSource
{
    public abstract string DisplayName { get; }

    /// <summary>
    /// Parses a user input string into the appropriate DataSource type
    /// </summary>
    public static DataSource Parse(string input, EnvironmentManager? envManager = null)
    {
        // The checks run in a fixed order and the first match wins: '@' environment, URI scheme,
        // git: prefix, .json, .sql, existing directory, key=value connection string, then bare
        // environment name. Example: 'prod' matches no prefix, extension or directory and has no
        // Host, so it is finally looked up as an environment.
        if (string.IsNullOrWhiteSpace(input))
            throw new ArgumentException("Data source cannot be empty", nameof(input));

        // Environment reference: @prefix
        if (input.StartsWith('@'))
        {
            // Everything after '@' is the name. GetEnvironment lowercases it, so '@Prod' and
            // '@prod' find the same entry.
            var envName = input[1..];
            if (envManager == null)
                throw new InvalidOperationException($"Environment manager required to resolve environment '{envName}'");
            
            var env = envManager.GetEnvironment(envName);
            if (env == null)
                throw new InvalidOperationException($"Environment '{envName}' not found. Run 'pgc env list' to see available environments.");
            
            // The environment name becomes ProfileName, so DisplayName shows it instead of
            // host/database.
            return new DatabaseSource(env.Uri, profileName: envName);
        }

        // PostgreSQL URI
        if (input.StartsWith("postgres://", StringComparison.OrdinalIgnoreCase) || 
            input.StartsWith("postgresql://", StringComparison.OrdinalIgnoreCase))
        {
            return new DatabaseSource(input);
        }

        // Git reference: git:<ref>:<filepath> or git:<ref> (defaults to schema.sql)
        if (input.StartsWith("git:", StringComparison.OrdinalIgnoreCase))
        {
            return GitRefSource.Parse(input);
        }

        // .json file -> SnapshotFileSource
        if (input.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
        {
            return new SnapshotFileSource(input);
        }

        // .sql file -> SqlFileSource
        if (input.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
        {
            return new SqlFileSource(input);
        }

        // Directory -> SqlFolderSource
        if (Directory.Exists(input))
        {
            // The directory check comes after the extension checks, so a folder whose name ends in
            // .json or .sql is taken as a file path.
            return new SqlFolderSource(input);
        }

        // Check if it looks like a connection string (has Host and Database)
        try
        {
            // The builder throws on text that is not key=value pairs, and the catch below treats
            // that as not a connection string. Example: 'Host=localhost;Database=app' has both
            // keys and becomes a DatabaseSource, while 'Host=localhost' alone falls through.
            var builder = new NpgsqlConnectionStringBuilder(input);
            if (!string.IsNullOrEmpty(builder.Host) && !string.IsNullOrEmpty(builder.Database))
            {
                return new DatabaseSource(input);
            }
        }
        catch
        {
            // Not a valid connection string, continue
        }

        // Try as environment name (without @prefix)
        if (envManager != null)
        {
            // Bare names are tried last, so a file, folder or connection string with the same text
            // wins over an environment of that name.
            var env = envManager.GetEnvironment(input);
            if (env != null)
            {
                return new DatabaseSource(env.Uri, profileName: input);
            }
        }

        throw new ArgumentException(
            $"Cannot determine data source type for '{input}'. " +
            "Expected: postgres:// URI, environment name, .json snapshot, .sql file, or folder of .sql files");
    }
}

/// <summary>
/// A PostgreSQL database connection source
/// </summary>
public class DatabaseSource : DataSource
{
    public string ConnectionString { get; }
    public string? ProfileName { get; }

    /// <summary>
    /// Uses the profile name when one was given; otherwise it uses host/database parsed from the
    /// connection string.
    /// </summary>
    public override string DisplayName => ProfileName ?? ExtractDisplayName();

    public DatabaseSource(string connectionString, string? profileName = null)
    {
        // Variables are expanded once, here, so ConnectionString and every builder made from it
        // hold the expanded text.
        ConnectionString = ExpandEnvironmentVariables(connectionString);
        ProfileName = profileName;
    }

    /// <summary>
    /// Gets a configured NpgsqlConnectionStringBuilder from this source
    /// </summary>
    public NpgsqlConnectionStringBuilder GetConnectionBuilder()
    {
        // URIs go through the custom parser, which also sets the pooling, TLS and timeout
        // defaults. Key=value strings are handed to Npgsql unchanged and get none of those
        // defaults.
        if (ConnectionString.StartsWith("postgres://", StringComparison.OrdinalIgnoreCase) ||
            ConnectionString.StartsWith("postgresql://", StringComparison.OrdinalIgnoreCase))
        {
            return ParsePostgresUri(ConnectionString);
        }

        return new NpgsqlConnectionStringBuilder(ConnectionString);
    }

    private static NpgsqlConnectionStringBuilder ParsePostgresUri(string uri)
    {
        var match = System.Text.RegularExpressions.Regex.Match(
            uri,
            @"^postgres(?:ql)?://(?:(?<user>[^:@]+)(?::(?<pass>[^@]*))?@)?(?<host>[^:/]+)(?::(?<port>\d+))?/(?<db>[^?]+)(?:\?(?<params>.*))?$",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        if (!match.Success)
            throw new ArgumentException($"Invalid PostgreSQL URI: {uri}");

        var builder = new NpgsqlConnectionStringBuilder
        {
            Host = match.Groups["host"].Value,
            Database = match.Groups["db"].Value,
            Pooling = false,               // Avoid lingering connections on exit
            SslMode = SslMode.Prefer,      // Use TLS when the server offers it
            Timeout = 30,                  // Connect timeout
            CommandTimeout = 60            // Query timeout
        };

        // Optional groups are applied only when present, which leaves Npgsql's own default for a
        // missing user, password or port.
        if (match.Groups["user"].Success)
            builder.Username = Uri.UnescapeDataString(match.Groups["user"].Value);
        
        if (match.Groups["pass"].Success)
            builder.Password = Uri.UnescapeDataString(match.Groups["pass"].Value);
        
        // The pattern admits only digits, but a digit run beyond the int range still makes
        // int.Parse throw.
        if (match.Groups["port"].Success)
            builder.Port = int.Parse(match.Groups["port"].Value);

        // Parse additional query parameters
        if (match.Groups["params"].Success)
        {
            // Each pair is split on its first '=' only, so values may contain '='. Entries with no
            // '=' are dropped, and unknown keys are ignored.
            foreach (var param in match.Groups["params"].Value.Split('&')
                .Select(p => p.Split('=', 2))
                .Where(p => p.Length == 2))
            {
                var key = param[0].ToLowerInvariant();
                var value = Uri.UnescapeDataString(param[1]);
                
                switch (key)
                {
                    case "sslmode":
                        // Hyphens are removed so libpq-style names map onto the enum:
                        // 'verify-full' becomes 'verifyfull', which matches SslMode.VerifyFull
                        // case-insensitively. An unknown mode name throws.
                        builder.SslMode = Enum.Parse<SslMode>(value.Replace("-", ""), ignoreCase: true);
                        break;
                    case "connect_timeout":
                        // A connect_timeout parameter overrides the 30-second default set above;
                        // non-numeric text throws.
                        builder.Timeout = int.Parse(value);
                        break;
                    case "application_name":
                        builder.ApplicationName = value;
                        break;
                }
            }
        }

        return builder;
    }

    private static string ExpandEnvironmentVariables(string input)
    {
        return System.Text.RegularExpressions.Regex.Replace(
            input,
            @"\$\{?(\w+)\}?",
            match => Environment.GetEnvironmentVariable(match.Groups[1].Value) ?? match.Value);
    }

    private string ExtractDisplayName()
    {
        try
        {
            // Any failure to parse falls back to the raw connection string, so reading DisplayName
            // does not throw on a malformed string.
            var builder = GetConnectionBuilder();
            return $"{builder.Host}/{builder.Database}";
        }
        catch
        {
            return ConnectionString;
        }
    }
}

/// <summary>
/// A saved snapshot file (.json)
/// </summary>
public class SnapshotFileSource : DataSource
{
    public string FilePath { get; }
    public override string DisplayName => Path.GetFileName(FilePath);

    public SnapshotFileSource(string filePath)
    {
        // A relative path is resolved against the current directory at construction, so later
        // directory changes do not alter FilePath.
        FilePath = Path.GetFullPath(filePath);
        if (!File.Exists(FilePath))
            throw new FileNotFoundException($"Snapshot file not found: {FilePath}");
    }
}

/// <summary>
/// A single SQL file (.sql)
/// </summary>
public class SqlFileSource : DataSource
{
    public string FilePath { get; }
    public override string DisplayName => Path.GetFileName(FilePath);

    public SqlFileSource(string filePath)
    {
        FilePath = Path.GetFullPath(filePath);
        if (!File.Exists(FilePath))
            throw new FileNotFoundException($"SQL file not found: {FilePath}");
    }
}

/// <summary>
/// A folder containing SQL files (non-recursive)
/// </summary>
public class SqlFolderSource : DataSource
{
    public string FolderPath { get; }
    public string[] SqlFiles { get; }
    /// <summary>
    /// Trailing separators are trimmed first because GetFileName returns an empty string for a path
    /// ending in one. For example, '/data/sql/' displays as 'sql/'.
    /// </summary>
    public override string DisplayName => Path.GetFileName(FolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)) + "/";

    public SqlFolderSource(string folderPath)
    {
        FolderPath = Path.GetFullPath(folderPath);
        if (!Directory.Exists(FolderPath))
            throw new DirectoryNotFoundException($"SQL folder not found: {FolderPath}");

        // Only the top folder is read, and files are sorted ignoring case, so the order is
        // lexical. '001_init.sql' precedes '010_users.sql', but '10.sql' would precede '9.sql'.
        SqlFiles = Directory.GetFiles(FolderPath, "*.sql", SearchOption.TopDirectoryOnly)
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // An empty folder is rejected here, so ReadCombinedContentAsync always has at least one
        // file to read.
        if (SqlFiles.Length == 0)
            throw new InvalidOperationException($"No .sql files found in folder: {FolderPath}");
    }

    /// <summary>
    /// Reads and concatenates all SQL files in the folder
    /// </summary>
    public async Task<string> ReadCombinedContentAsync(CancellationToken cancellationToken = default)
    {
        var sb = new System.Text.StringBuilder();
        // Files are read in SqlFiles order. Each one is preceded by a '-- Source:' line naming it
        // and followed by a blank line. The header is an SQL line comment, so it marks each file's
        // origin without adding statements.
        foreach (var file in SqlFiles)
        {
            var content = await File.ReadAllTextAsync(file, cancellationToken);
            sb.AppendLine($"-- Source: {Path.GetFileName(file)}");
            sb.AppendLine(content);
            sb.AppendLine();
        }
        return sb.ToString();
    }
}

/// <summary>
/// A file from a git revision (git:&lt;ref&gt;:&lt;filepath&gt;)
/// </summary>
public class GitRefSource : DataSource
{
    public string GitRef { get; }
    public string FilePath { get; }
    public override string DisplayName => $"git:{GitRef}:{FilePath}";

    public GitRefSource(string gitRef, string filePath)
    {
        GitRef = gitRef;
        FilePath = filePath;
    }

    public static GitRefSource Parse(string input)
    {
        // Format: git:<ref>:<filepath> or git:<ref> (defaults to schema.sql)
        var withoutPrefix = input[4..]; // Remove "git:"
        // The split happens at the first colon only, so the ref cannot contain ':' but the path
        // can. Example: 'git:main:db/schema.sql' gives ref 'main' and path 'db/schema.sql', and
        // 'git:v2' gives ref 'v2' and path 'schema.sql'.
        var colonIndex = withoutPrefix.IndexOf(':');

        string gitRef;
        string filePath;

        if (colonIndex == -1)
        {
            // Just git:ref - default to schema.sql
            gitRef = withoutPrefix;
            filePath = "schema.sql";
        }
        else
        {
            gitRef = withoutPrefix[..colonIndex];
            filePath = withoutPrefix[(colonIndex + 1)..];
        }

        // 'git::x.sql' and a bare 'git:' both leave an empty ref and are rejected here; the file
        // path gets no such check.
        if (string.IsNullOrWhiteSpace(gitRef))
            throw new ArgumentException("Git ref cannot be empty. Example: git:main:schema.sql");

        return new GitRefSource(gitRef, filePath);
    }

    /// <summary>
    /// Reads the file content from the specified git ref
    /// </summary>
    public async Task<string> ReadContentAsync(CancellationToken cancellationToken = default)
    {
        // '<ref>:<path>' is git's syntax for a file's contents at a revision. git finds the
        // repository from the current working directory.
        var gitSpec = $"{GitRef}:{FilePath}";
        
        var startInfo = new ProcessStartInfo
        {
            FileName = "git",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // Arguments go through ArgumentList, so the ref and path each reach git as a single
        // argument, with no shell or quoting in between.
        startInfo.ArgumentList.Add("show");
        startInfo.ArgumentList.Add(gitSpec);

        using var process = Process.Start(startInfo) 
            ?? throw new InvalidOperationException("Failed to start git process");

        var output = await process.StandardOutput.ReadToEndAsync(cancellationToken);
        var error = await process.StandardError.ReadToEndAsync(cancellationToken);
        
        // The exit has to be awaited before ExitCode can be read.
        await process.WaitForExitAsync(cancellationToken);

        // A non-zero exit becomes an exception carrying git's trimmed error text and the exact
        // command tried; any output is discarded.
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException(
                $"Git command failed (exit code {process.ExitCode}): {error.Trim()}\n" +
                $"Make sure you're in a git repository and the ref/path exists.\n" +
                $"Tried: git show {gitSpec}");
        }

        return output;
    }
}
