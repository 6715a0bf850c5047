/*
 * Starts a host that serves requests over standard input and output, with dependency injection in
 * place of a web server. RunAsync builds the service provider, routes task change notifications
 * into throttled "task:update" events, and prepares the SQLite database. It then writes a ready
 * line to stdout and hands control to the dispatcher until the token is cancelled.
 * BuildServiceProvider wires every service, chooses the licence service from environment variables
 * and points the database at the path from ResolveSqlitePath.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using DraraVia.Controllers;
using DraraVia.Models;
using DraraVia.Services;
using DraraVia.Services.Postgres;
using ScriptPlanning;
using Utils;
using Scripting.Formatting;
using System.Collections.Concurrent;
using TaskStatus = DraraVia.Models.TaskStatus;

namespace WebApplication1.Stdio;

public static class StdioHost
{
    /// <summary>
    /// Runs until the dispatcher returns. Database setup finishes before the ready line is written,
    /// so no request is served against an unmigrated store.
    /// </summary>
    public static async Task RunAsync(
        CancellationToken ct = default)
    {
        var sp = BuildServiceProvider();

        // Throttle task:update events to at most one per 200ms per job
        // to avoid stdout flooding during rapid comparison progress.
        var lastEmitTicks = new ConcurrentDictionary<int, long>();
        const long minEmitInterval = TimeSpan.TicksPerMillisecond * 200;
        // This replaces any handler already set on the static hook, so only the latest host's
        // handler receives task changes.
        AppTask.OnChanged = t =>
        {
            // Only Running updates are throttled. With a 200ms interval, an update at 0ms is
            // emitted, one at 150ms is dropped and one at 210ms is emitted.
            if (t.TaskStatus == TaskStatus.Running)
            {
                var now = DateTime.UtcNow.Ticks;
                // A task seen for the first time gets 0. The current tick count is then far past
                // the interval, so its first update is always emitted.
                var last = lastEmitTicks.GetOrAdd(t.Id, 0L);
                if (now - last < minEmitInterval)
                    return;
                lastEmitTicks[t.Id] = now;
            }
            else
            {
                // Any status other than Running is always emitted, so the final outcome is never
                // dropped even if the last progress update was. Removing the entry means a task
                // that runs again starts with no throttle history.
                lastEmitTicks.TryRemove(t.Id, out _);
            }

            // The payload carries a single-element message array holding the current progress
            // message. The resource type is sent as its enum name.
            StdioDispatcher.EmitEvent("task:update", new
            {
                JobId = t.JobId,
                IsRunning = t.TaskStatus == TaskStatus.Running,
                IsComplete = t.TaskStatus == TaskStatus.Success,
                WasCancelled = t.TaskStatus == TaskStatus.Cancelled,
                ErrorMessage = t.ErrorMessage,
                MessageTexts = new[] { t.ProgressMessage },
                ProgressUpdates = t.NumProgressUpdates,
                LastNoticeMessage = t.LastNoticeMessage,
                ResourceId = t.ResourceId,
                ResourceType = t.ResourceType.ToString(),
            });
        };

        // Run migrations and configure SQLite pragmas at startup.
        using (var scope = sp.CreateScope())
        {
            var ctx = scope.ServiceProvider.GetRequiredService<PgCompareContext>();
            ctx.Database.Migrate();
            ctx.Database.ExecuteSql($"PRAGMA journal_mode = WAL;");
            ctx.Database.ExecuteSql($"PRAGMA auto_vacuum = FULL;");
            // Foreign key enforcement is switched off here for this connection, which matches the
            // "Foreign Keys=False" setting in the connection string.
            ctx.Database.ExecuteSql($"PRAGMA foreign_keys = OFF;");
            AdHocComparisonSweeper.Sweep(ctx);
        }

        // Signal ready after DB is initialized
        Console.WriteLine(@"{""type"":""ready""}");
        // Flushing pushes the ready line out before the dispatcher takes over, so it is not held
        // in the output buffer.
        await Console.Out.FlushAsync();

        var dispatcher = new StdioDispatcher(sp);
        await dispatcher.RunAsync(ct);
    }

    /// <summary>
    /// Returns the root provider. Services registered as singletons keep their state for as long as
    /// this provider lives.
    /// </summary>
    internal static ServiceProvider BuildServiceProvider()
    {
        var services = new ServiceCollection();
        services.AddLogging();

        var sqlitePath = ResolveSqlitePath();

        // The context is transient, so each resolution gets a new PgCompareContext, while its
        // options are scoped. Shared cache and a 30-second default timeout are set on the
        // connection string.
        services.AddDbContext<PgCompareContext>(opt =>
            opt.UseSqlite($"Data Source = {sqlitePath};Cache=Shared;Default Timeout=30;Foreign Keys=False"),
            ServiceLifetime.Transient,
            ServiceLifetime.Scoped);

        // These Postgres-facing workers are transient, so each resolution gets a fresh instance.
        services.AddTransient<ISnapshotter,               PgSnapshotter>();
        services.AddTransient<IConnectionTester,          PgConnectionTester>();
        services.AddTransient<IDatabaseListGetter,        PgDatabaseListGetter>();
        services.AddTransient<ISchemaListGetter,          PgSchemaListGetter>();
        services.AddTransient<IPgEnvironmentDetector,     PgEnvironmentDetector>();
        services.AddTransient<IComparisonCreator,         PgComparisonCreator>();
        services.AddTransient<IDataComparisonCreator,     PgDataComparisonCreator>();
        services.AddTransient<ICreateScriptCreator,       PgCreateScriptCreator>();
        services.AddTransient<IChangeScriptCreator,       PgChangeScriptCreator>();
        services.AddTransient<IScriptFormatter,           PgScriptFormatter>();

        services.AddTransient<ICreateDatabaseScripter,    CreateDatabaseScripter>();
        services.AddTransient<ICreateTableScripter,       CreateTableScripter>();
        services.AddTransient<ICreateTriggerScripter,     CreateTriggerScripter>();
        services.AddTransient<ICreateViewScripter,        CreateViewScripter>();
        services.AddTransient<ICreateFunctionScripter,    CreateFunctionScripter>();
        services.AddTransient<ICreateUserScripter,        CreateUserScripter>();
        services.AddTransient<ICreateIndexScripter,       CreateIndexScripter>();
        services.AddTransient<ICreateSchemaScripter,      CreateSchemaScripter>();
        services.AddTransient<ICreateCompositeTypeScripter, CreateCompositeTypeScripter>();
        services.AddTransient<ICreateDomainScripter,      CreateDomainScripter>();
        services.AddTransient<ICreateMaterializedViewScripter, CreateMaterializedViewScripter>();
        services.AddTransient<ICreateExtensionScripter,   CreateExtensionScripter>();
        services.AddTransient<ICreateAccessMethodScripter, CreateAccessMethodScripter>();
        services.AddTransient<ICreateCastScripter,        CreateCastScripter>();
        services.AddTransient<ICreateConversionScripter,  CreateConversionScripter>();
        services.AddTransient<ICreateEventTriggerScripter, CreateEventTriggerScripter>();
        services.AddTransient<ICreateForeignDataWrapperScripter, CreateForeignDataWrapperScripter>();
        services.AddTransient<ICreateOperatorFamilyScripter, CreateOperatorFamilyScripter>();
        services.AddTransient<ICreateTablespaceScripter,  CreateTablespaceScripter>();
        services.AddTransient<ICreateServerScripter,      CreateServerScripter>();
        services.AddTransient<ICreateTextSearchParser,    CreateTextSearchParser>();
        services.AddTransient<ICreateTextSearchTemplateScripter, CreateTextSearchTemplateScripter>();
        services.AddTransient<ICreateTextSearchConfigurationScripter, CreateTextSearchConfigurationScripter>();
        services.AddTransient<ICreateTextSearchDictionaryScripter, CreateTextSearchDictionaryScripter>();
        services.AddTransient<ICreateUserMappingScripter, CreateUserMappingScripter>();
        services.AddTransient<ICreatePublicationScripter, CreatePublicationScripter>();
        services.AddTransient<ICreateSubscriptionScripter, CreateSubscriptionScripter>();
        services.AddTransient<ICreateStatisticsScripter,  CreateStatisticsScripter>();
        services.AddTransient<ICreatePolicyScripter,      CreatePolicyScripter>();
        services.AddTransient<ICreateEnumScripter,        CreateEnumScripter>();
        services.AddTransient<ICreateCollationScripter,   CreateCollationScripter>();
        services.AddTransient<ICreateSequenceScripter,    CreateSequenceScripter>();
        services.AddTransient<ICreateOperatorScripter,    CreateOperatorScripter>();
        services.AddTransient<ICreateForeignTableScripter, CreateForeignTableScripter>();

        // These are singletons, so each holds one shared instance for the life of the provider,
        // for example the task service and the script caches.
        services.AddSingleton<ITaskService,               TaskService>();
        services.AddSingleton<IDraftScriptService,        DraftScriptService>();
        services.AddSingleton<IDraftScriptCacheService,   DraftScriptCacheService>();
        services.AddSingleton<ICreateScriptCacheService,  CreateScriptCacheService>();
        services.AddSingleton<IScriptsFolderService,      ScriptsFolderService>();
        services.AddSingleton<IDraftDataCompareOptionsService, DraftDataCompareOptionsService>();
        services.AddSingleton<IDataDraftScriptService,    DataDraftScriptService>();
        services.AddSingleton<IScriptsFolderCreator,      PgScriptsFolderCreator>();

        // The order of checks matters. PGCOMPARE_TEST_LICENCE is read first and compared ignoring
        // case, so "inactive" wins even when PGCOMPARE_TEST_MODE is "1". PGCOMPARE_TEST_MODE must
        // equal "1" exactly, and any other value falls through to the real LicenceService.
        ILicenceService licenceService;
        var testLicence = Environment.GetEnvironmentVariable("PGCOMPARE_TEST_LICENCE");
        if (string.Equals(testLicence, "inactive", StringComparison.OrdinalIgnoreCase))
            licenceService = new AlwaysInactiveLicenceService();
        else if (string.Equals(testLicence, "active", StringComparison.OrdinalIgnoreCase))
            licenceService = new AlwaysActiveLicenceService();
        else if (Environment.GetEnvironmentVariable("PGCOMPARE_TEST_MODE") == "1")
            licenceService = new AlwaysActiveLicenceService();
        else
            licenceService = new LicenceService(
                new LicensingClient("https://licensing.vendor.example/api/"), "");
        // Because the variable is typed as ILicenceService, this registers the already-built
        // instance under that interface rather than under its concrete class.
        services.AddSingleton(licenceService);

        services.AddTransient<IDbContextCreator,          DbContextCreator>();
        services.AddTransient<ISentryLogger,              SentryLogger>();
        services.AddTransient<IDeployer,                  PgDeployer>();
        services.AddTransient<IComparisonOrchestrationService, ComparisonOrchestrationService>();
        services.AddTransient<IComparisonDeltaService,    ComparisonDeltaService>();
        services.AddTransient<IDependencyGraphService,     DependencyGraphService>();
        services.AddTransient<IProjectService,             ProjectService>();
        services.AddTransient<IComparisonService,          ComparisonService>();
        services.AddTransient<IPipelineService,            PipelineService>();

        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Every branch returns a file name in a folder chosen by environment and platform. Only the
    /// branches after the data-folder check create the folder.
    /// </summary>
    private static string ResolveSqlitePath()
    {
        var dataDir = Environment.GetEnvironmentVariable("PGCOMPARE_DATA_FOLDER");
        // An explicit data folder overrides everything else. Its directory is not created here, so
        // it must already exist.
        if (!string.IsNullOrWhiteSpace(dataDir))
            return Path.Combine(dataDir, "postgrescompare_7.db");

        var legacyPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "PostgresCompare",
            "postgrescompare_7.db");
        var newPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PostgresCompare",
            "postgrescompare_7.db");

        // An existing database in the roaming application data folder is kept in use, so installs
        // that already have one do not switch to the local folder.
        if (File.Exists(legacyPath))
            return legacyPath;

        // GetFolderPath can return an empty string when the local application data folder is
        // unavailable. In that case the roaming path is used instead.
        var path = string.IsNullOrWhiteSpace(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
            ? legacyPath
            : newPath;
        // Creates the parent folder ahead of time so SQLite can create the database file on first
        // open.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        return path;
    }
}
