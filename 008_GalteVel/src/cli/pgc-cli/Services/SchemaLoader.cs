/*
 * Loads a schema from a database, a JSON snapshot, a SQL file, a SQL folder or a git ref, and
 * wraps it as a LoadedSchema. LoadAsync chooses the loader by the runtime type of the source. The
 * database path reads a catalog over Npgsql. The snapshot path deserializes a catalog with shared
 * Json.NET settings. The three SQL paths read text, strip psql metacommands and parse it with the
 * shared SQL loader. Catalog is set only for database and snapshot loads; SQL-based loads leave it
 * null.
 */
using Comparison.Comparers;
using Catalogs;
using CatalogBuilders;
using Npgsql;
using GalteVel.Infrastructure;
using PostgreSQLParser;
using ScriptPlanning;
using Snapshotting;
using System.Data.Common;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GalteVel.Services;

/// <summary>
/// Service for loading PostgreSQL schemas from various sources.
/// </summary>
public class SchemaLoader : ISchemaLoader
{
    // SQL parser for file-based sources
    private readonly SqlSchemaLoader _sqlLoader = new();

    // Snapshot serialization settings
    private static readonly JsonSerializerSettings SerializationSettings = new()
    {
        TypeNameHandling = TypeNameHandling.Auto,
        SerializationBinder = new SnapshotTypeBinder(),
        PreserveReferencesHandling = PreserveReferencesHandling.All,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
        Converters = new List<JsonConverter>
        {
            new ShortArrayConverter(),
            new PreservedArrayConverter()
        },
        Error = (sender, args) =>
        {
            // Leaving Handled false makes any deserialization error propagate out of
            // DeserializeObject instead of being skipped.
            args.ErrorContext.Handled = false;
        }
    };

    // Snapshots written with PreserveReferencesHandling.All (create_snapshot) wrap arrays as {"$id":..,"$values":[..]},
    // which Json.NET cannot read back into an array ("Cannot preserve reference to array").
    private sealed class PreservedArrayConverter : JsonConverter
    {
        /// <summary>
        /// byte[] is left out so Json.NET's own base64 handling still applies to it.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType.IsArray && objectType != typeof(byte[]);
        /// <summary>
        /// With CanWrite false, serialization uses the default writer and WriteJson is never
        /// reached.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Accepts three shapes: a "$ref" object pointing at an already-read array, a
        /// {"$id","$values"} wrapper, or a plain JSON array.
        /// </summary>
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var token = JToken.Load(reader);
            // A reference resolves to the object registered under that $id earlier in the same
            // read.
            if (token is JObject obj && obj["$ref"] is JToken reference)
                return serializer.ReferenceResolver!.ResolveReference(serializer, (string)reference!);
            // A wrapper without "$values" yields an empty array.
            var values = token is JObject wrapped ? wrapped["$values"] as JArray ?? new JArray() : (JArray)token;
            var elementType = objectType.GetElementType()!;
            var array = Array.CreateInstance(elementType, values.Count);
            for (var i = 0; i < values.Count; i++)
                array.SetValue(values[i].ToObject(elementType, serializer), i);
            // The array is registered under its $id only after it is filled, so later "$ref"
            // tokens resolve to the finished array.
            if (token is JObject withId && withId["$id"] is JToken id)
                serializer.ReferenceResolver!.AddReference(serializer, (string)id!, array);
            return array;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
    }

    /// <summary>
    /// Restricts which type names in "$type" tokens may be instantiated. Anything the rule below
    /// rejects stops the whole load with a JsonSerializationException.
    /// </summary>
    private sealed class SnapshotTypeBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// These are the assembly of SnapshotFile, the assembly of CatalogBuilder, and the assembly
        /// that declares the type of SnapshotFile.Catalog.
        /// </summary>
        private static readonly Assembly[] AllowedAssemblies =
        {
            typeof(SnapshotFile).Assembly,
            typeof(CatalogBuilder).Assembly,
            typeof(SnapshotFile).GetProperty(nameof(SnapshotFile.Catalog))!.PropertyType.Assembly
        };

        public override Type BindToType(string? assemblyName, string typeName)
        {
            var type = base.BindToType(assemblyName, typeName);
            if (!IsAllowed(type))
                throw new JsonSerializationException($"Type not permitted in snapshot: {typeName}");
            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type. A generic type passes if it comes from an
        /// allowed assembly or from the System.Collections.Generic or System namespace, and every
        /// type argument passes too; for example, Dictionary&lt;string,int&gt; passes. A
        /// non-generic type must be in an allowed assembly, or be a primitive, an enum, string or
        /// decimal.
        /// </summary>
        private static bool IsAllowed(Type type) =>
            type.IsArray ? IsAllowed(type.GetElementType()!) :
            type.IsGenericType ? (AllowedAssemblies.Contains(type.Assembly) || type.Namespace == "System.Collections.Generic" || type.Namespace == "System")
                                 && type.GetGenericArguments().All(IsAllowed) :
            AllowedAssemblies.Contains(type.Assembly) || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
    }

    /// <summary>
    /// The filter and snapshot options are used only by the database path. When null, the defaults
    /// turn every object type on.
    /// </summary>
    public async Task<LoadedSchema> LoadAsync(
        DataSource source,
        ObjectTypeFilterOptions? filterOptions = null,
        SnapshotOptions? snapshotOptions = null,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var filterOpts = filterOptions ?? CreateDefaultFilterOptions();
        var snapshotOpts = snapshotOptions ?? new SnapshotOptions();

        return source switch
        {
            DatabaseSource db => await LoadFromDatabaseAsync(db, filterOpts, snapshotOpts, progress, cancellationToken),
            SnapshotFileSource snapshot => await LoadFromSnapshotAsync(snapshot, progress, cancellationToken),
            SqlFileSource sqlFile => await LoadFromSqlFileAsync(sqlFile, progress, cancellationToken),
            SqlFolderSource sqlFolder => await LoadFromSqlFolderAsync(sqlFolder, progress, cancellationToken),
            GitRefSource gitRef => await LoadFromGitRefAsync(gitRef, progress, cancellationToken),
            _ => throw new NotSupportedException($"Unknown data source type: {source.GetType().Name}")
        };
    }

    private async Task<LoadedSchema> LoadFromDatabaseAsync(
        DatabaseSource source,
        ObjectTypeFilterOptions filterOptions,
        SnapshotOptions snapshotOptions,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report($"Connecting to {source.DisplayName}...");

        var connectionStringBuilder = source.GetConnectionBuilder();
        // The connection is disposed when this method returns, which happens after the catalog has
        // been built.
        await using var connection = new NpgsqlConnection(connectionStringBuilder.ToString());
        await connection.OpenAsync(cancellationToken);

        progress?.Report("Reading catalog...");

        var queries = new Queries(snapshotOptions, "");
        var catalogBuilder = new CatalogBuilder(queries, filterOptions);

        // Build runs on the thread pool. The token only keeps that work from starting if it is
        // already cancelled; it is not passed into Build itself.
        var catalog = await Task.Run(() => catalogBuilder.Build(
            connection,
            connection.PostgreSqlVersion,
            null,
            null), cancellationToken);

        return new LoadedSchema
        {
            Name = source.DisplayName,
            Catalog = catalog,
            SchemaSource = new PgCatalogSchemaSource(catalog),
            Source = source
        };
    }

    private async Task<LoadedSchema> LoadFromSnapshotAsync(
        SnapshotFileSource source,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report($"Loading snapshot {source.DisplayName}...");

        var json = await File.ReadAllTextAsync(source.FilePath, cancellationToken);
        // A null result, as for a JSON literal null, becomes an exception naming the file.
        var snapshot = JsonConvert.DeserializeObject<SnapshotFile>(json, SerializationSettings)
                       ?? throw new InvalidOperationException($"Failed to deserialize snapshot: {source.FilePath}");

        return new LoadedSchema
        {
            Name = snapshot.DatabaseName ?? source.DisplayName,
            Catalog = snapshot.Catalog,
            SchemaSource = new PgCatalogSchemaSource(snapshot.Catalog),
            Source = source
        };
    }

    private async Task<LoadedSchema> LoadFromSqlFileAsync(
        SqlFileSource source,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report($"Reading SQL file {source.DisplayName}...");

        var sqlContent = await File.ReadAllTextAsync(source.FilePath, cancellationToken);

        // Strip psql metacommands
        sqlContent = StripMetacommands(sqlContent);

        progress?.Report("Parsing SQL...");

        var schema = await Task.Run(() => _sqlLoader.LoadFromString(sqlContent), cancellationToken);

        progress?.Report("Parse complete");

        return new LoadedSchema
        {
            Name = source.DisplayName,
            SchemaSource = new SqlSchemaSource(schema, source.DisplayName),
            Source = source
        };
    }

    private async Task<LoadedSchema> LoadFromSqlFolderAsync(
        SqlFolderSource source,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report($"Reading {source.SqlFiles.Length} SQL files from {source.DisplayName}...");

        // All files in the folder are read as one combined text, so they are parsed together in a
        // single pass.
        var sqlContent = await source.ReadCombinedContentAsync(cancellationToken);

        // Strip psql metacommands
        sqlContent = StripMetacommands(sqlContent);

        progress?.Report("Parsing SQL...");

        var schema = await Task.Run(() => _sqlLoader.LoadFromString(sqlContent), cancellationToken);

        progress?.Report("Parse complete");

        return new LoadedSchema
        {
            Name = source.DisplayName,
            SchemaSource = new SqlSchemaSource(schema, source.DisplayName),
            Source = source
        };
    }

    private async Task<LoadedSchema> LoadFromGitRefAsync(
        GitRefSource source,
        IProgress<string>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report($"Reading {source.FilePath} from git ref {source.GitRef}...");

        // The file content is read as it exists at the given git ref, not from the working copy.
        var sqlContent = await source.ReadContentAsync(cancellationToken);

        // Strip psql metacommands
        sqlContent = StripMetacommands(sqlContent);

        progress?.Report("Parsing SQL...");

        var schema = await Task.Run(() => _sqlLoader.LoadFromString(sqlContent), cancellationToken);

        progress?.Report("Parse complete");

        return new LoadedSchema
        {
            Name = source.DisplayName,
            SchemaSource = new SqlSchemaSource(schema, source.DisplayName),
            Source = source
        };
    }

    /// <summary>
    /// Strips psql metacommands (lines starting with \) from SQL content.
    /// </summary>
    private static string StripMetacommands(string sql)
    {
        // With Multiline, ^ and $ apply to each line. A line starting with a backslash and then a
        // letter or underscore, such as "\connect db", becomes empty, but its line break stays. A
        // line indented before the backslash is kept.
        return Regex.Replace(sql, @"^\\[a-zA-Z_]+.*$", "", RegexOptions.Multiline);
    }

    private static ObjectTypeFilterOptions CreateDefaultFilterOptions()
    {
        // Every flag set here is true, so catalog reads without explicit filter options include
        // all these object types.
        return new ObjectTypeFilterOptions
        {
            CompareRoles = true,
            CompareDatabases = true,
            CompareTablespaces = true,
            CompareTables = true,
            CompareViews = true,
            CompareMaterializedViews = true,
            CompareTriggers = true,
            CompareFunctions = true,
            CompareProcedures = true,
            CompareIndexes = true,
            CompareSchemas = true,
            CompareCompositeTypes = true,
            CompareEnums = true,
            CompareDomains = true,
            CompareExtensions = true,
            CompareAccessMethods = true,
            CompareCasts = true,
            CompareConversions = true,
            CompareEventTriggers = true,
            CompareForeignDataWrappers = true,
            CompareOperatorFamilies = true,
            CompareForeignServers = true,
            CompareTextSearchParsers = true,
            CompareTextSearchTemplates = true,
            CompareTextSearchDictionaries = true,
            CompareTextSearchConfigurations = true,
            CompareUserMappings = true,
            ComparePublications = true,
            CompareSubscriptions = true,
            CompareStatistics = true,
            ComparePolicies = true,
            CompareSequences = true,
            CompareOperators = true,
            CompareForeignTables = true,
            CompareAggregates = true,
            CompareRanges = true
        };
    }
}
