using DatabaseObjects;
using Hangfire;
using Hangfire.MemoryStorage;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using DraraVia.Controllers;
using DraraVia.Models;
using DraraVia.Services;
using Snapshotting;
using System;
using System.IO;
using Comparing;
using DataCompare;
using DatabaseObjects.Databases;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Npgsql;
using PostgreSQLParser.Codes;
using Scripting;
using Scripting.Formatting;
using ScriptPlanning;
using Snapshotting.Postgres;
using Utils;


namespace WebApplication1
{
    public class Startup
    {
        /// <summary>
        /// The hosting environment is kept so ConfigureServices can pick the production or local
        /// licensing URLs.
        /// </summary>
        public Startup(IConfiguration configuration, Microsoft.AspNetCore.Hosting.IHostingEnvironment hostingEnvironment)
        {
            Configuration = configuration;
            CurrentEnvironment = hostingEnvironment;
        }

        private Microsoft.AspNetCore.Hosting.IHostingEnvironment CurrentEnvironment { get; }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // These candidates repeat the resolution in DbContextCreator; they are computed once
            // here and captured by the options lambda below.
            var applicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoTro", "privotro_7.db");
            var localApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrivoTro", "privotro_7.db");
            var environmentVariable = Environment.GetEnvironmentVariable("PGCOMPARE_DATA_FOLDER");
            var environmentPath = !string.IsNullOrWhiteSpace(environmentVariable) ? Path.Combine(environmentVariable, "privotro_7.db") : string.Empty;
            var isMacOS = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX);
            if (isMacOS)
            {
                // The container is not built yet, so this logger is created directly to record
                // which paths were considered on macOS.
                var logger = new SentryLogger();
                
                logger.Log($"environmentPath={environmentPath}{Environment.NewLine}localApplicationDataPath={localApplicationDataPath}{Environment.NewLine}applicationDataPath={applicationDataPath}");
            }
            
            // UseMemoryStorage sets the global Hangfire storage and returns it, and the same
            // instance is handed to AddHangfire. Queued jobs are held in memory and lost when the
            // process exits.
            var inMemory = GlobalConfiguration.Configuration.UseMemoryStorage();
            services.AddHangfire(x => x.UseStorage(inMemory));

            // With a transient context and scoped options, this lambda runs once per scope, the
            // first time options are resolved. The file checks and directory creation therefore
            // repeat per scope, while each resolution returns a new context.
            services.AddDbContext<PgCompareContext>(opt =>
            {
                var path = string.Empty;
                // Order of choice: PGCOMPARE_DATA_FOLDER if set, then an existing roaming file,
                // then the local folder, falling back to roaming when GetFolderPath returns empty.
                // For example, with no variable and no roaming file on a normal profile, the local
                // path is created and used.
                if (string.IsNullOrWhiteSpace(environmentPath))
                {
                    if (System.IO.File.Exists(applicationDataPath))
                    {
                        path = applicationDataPath;
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)))
                        {
                            if (!System.IO.File.Exists(applicationDataPath))
                                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(applicationDataPath));//Ensure folder exists
                            path = applicationDataPath;
                        }
                        else
                        {
                            if (!System.IO.File.Exists(localApplicationDataPath))
                                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(localApplicationDataPath));//Ensure folder exists
                            path = localApplicationDataPath;
                        }
                    }
                }
                else
                {
                    path = environmentPath;
                }

                // The connection string matches DbContextCreator, so both routes open the same
                // file with the same cache mode and 30-second default command timeout.
                opt.UseSqlite($"Data Source = {path};Cache=Shared;Default Timeout=30");
            }, ServiceLifetime.Transient, ServiceLifetime.Scoped);
            services.AddControllers().AddNewtonsoftJson();
            services.AddMvc(options =>
            {
                // UseMvc in Configure throws while endpoint routing is enabled, so it is turned
                // off here.
                options.EnableEndpointRouting = false;
            });

            services.Configure<GzipCompressionProviderOptions>(options =>
            {
                // Sets the gzip level to Optimal; it takes effect only once UseResponseCompression
                // is added in Configure.
                options.Level = System.IO.Compression.CompressionLevel.Optimal;
            });

            services.AddResponseCompression();


            //Add transient here means that a new instance will be needed for each Controller, so we'll have 
            //                                                                                              a new Snapshotter & DbContext each time, good.
            services.AddTransient<ISnapshotter, PgSnapshotter>();
            services.AddTransient<IConnectionTester, PgConnectionTester>();
            services.AddTransient<IDatabaseListGetter, PgDatabaseListGetter>();
            services.AddTransient<ISchemaListGetter, PgSchemaListGetter>();
            services.AddTransient<IComparisonCreator, PgComparisonCreator>();
            services.AddTransient<IDataComparisonCreator, PgDataComparisonCreator>();
            services.AddTransient<ICreateScriptCreator, PgCreateScriptCreator>();
            services.AddTransient<IChangeScriptCreator, PgChangeScriptCreator>();
            services.AddTransient<IScriptFormatter, PgScriptFormatter>();
            services.AddTransient<ICreateDatabaseScripter, CreateDatabaseScripter>();
            services.AddTransient<ICreateTableScripter, CreateTableScripter>();
            services.AddTransient<ICreateTriggerScripter, CreateTriggerScripter>();
            services.AddTransient<ICreateViewScripter, CreateViewScripter>();
            services.AddTransient<ICreateFunctionScripter, CreateFunctionScripter>();
            services.AddTransient<ICreateUserScripter, CreateUserScripter>();
            services.AddTransient<ICreateIndexScripter, CreateIndexScripter>();
            services.AddTransient<ICreateSchemaScripter, CreateSchemaScripter>();
            services.AddTransient<ICreateCompositeTypeScripter, CreateCompositeTypeScripter>();
            services.AddTransient<ICreateDomainScripter, CreateDomainScripter>();
            services.AddTransient<ICreateMaterializedViewScripter, CreateMaterializedViewScripter>();
            services.AddTransient<ICreateExtensionScripter, CreateExtensionScripter>();
            services.AddTransient<ICreateAccessMethodScripter, CreateAccessMethodScripter>();
            services.AddTransient<ICreateCastScripter, CreateCastScripter>();
            services.AddTransient<ICreateConversionScripter, CreateConversionScripter>();
            services.AddTransient<ICreateEventTriggerScripter, CreateEventTriggerScripter>();
            services.AddTransient<ICreateForeignDataWrapperScripter, CreateForeignDataWrapperScripter>();
            services.AddTransient<ICreateOperatorFamilyScripter, CreateOperatorFamilyScripter>();
            services.AddTransient<ICreateTablespaceScripter, CreateTablespaceScripter>();
            services.AddTransient<ICreateServerScripter, CreateServerScripter>();
            services.AddTransient<ICreateTextSearchParser, CreateTextSearchParser>();
            services.AddTransient<ICreateTextSearchTemplateScripter, CreateTextSearchTemplateScripter>();
            services.AddTransient<ICreateTextSearchConfigurationScripter, CreateTextSearchConfigurationScripter>();
            services.AddTransient<ICreateTextSearchDictionaryScripter, CreateTextSearchDictionaryScripter>();
            services.AddTransient<ICreateUserMappingScripter, CreateUserMappingScripter>();
            services.AddTransient<ICreatePublicationScripter, CreatePublicationScripter>();
            services.AddTransient<ICreateSubscriptionScripter, CreateSubscriptionScripter>();
            services.AddTransient<ICreateStatisticsScripter, CreateStatisticsScripter>();
            services.AddTransient<ICreatePolicyScripter, CreatePolicyScripter>();
            services.AddTransient<ICreateEnumScripter, CreateEnumScripter>();
            services.AddTransient<ICreateCollationScripter, CreateCollationScripter>();
            services.AddTransient<ICreateSequenceScripter, CreateSequenceScripter>();
            services.AddTransient<ICreateOperatorScripter, CreateOperatorScripter>();
            services.AddTransient<ICreateForeignTableScripter, CreateForeignTableScripter>();
            // Singletons live for the whole process and are shared by every request and background
            // job, so any state they hold carries over between requests.
            services.AddSingleton<ITaskService, TaskService>();
            services.AddSingleton<IDraftScriptService, DraftScriptService>();
            services.AddSingleton<IScriptsFolderService, ScriptsFolderService>();
            services.AddSingleton<IDraftDataCompareOptionsService, DraftDataCompareOptionsService>();
            services.AddSingleton<IDataDraftScriptService, DataDraftScriptService>();
            services.AddSingleton<IScriptsFolderCreator, PgScriptsFolderCreator>();

            // Production targets the remote licensing API; any other environment expects a
            // licensing server on localhost port 5000.
            var licenceUrl = CurrentEnvironment.IsProduction() ? "https://licensing.example/api/" : "http://localhost:5000/api/";
            
            // Built eagerly and registered as this instance, so the same LicenceService object is
            // returned to consumers and passed to every SharedProjectsService below.
            var licenceService = new LicenceService(new LicensingClient(licenceUrl), "");
            services.AddSingleton<ILicenceService>(licenceService);
            var appUrl = CurrentEnvironment.IsProduction() ? "https://licensing.example/api/" : "http://localhost:5000/api/";
            // The factory creates its script creators and formatter with new rather than from the
            // container, so changing the registrations above does not affect shared projects. Each
            // resolution gets a new service.
            services.AddTransient<ISharedProjectsService>(s => new SharedProjectsService(licenceService, new PgChangeScriptCreator(), new PgScriptFormatter(), new PgCreateScriptCreator(), appUrl));
            // Contexts from DbContextCreator are built outside any scope, so their callers own
            // disposal.
            services.AddTransient<IDbContextCreator, WebApplication1.DbContextCreator>();
            services.AddTransient<ISentryLogger, SentryLogger>();
            services.AddTransient<IDeployer, PgDeployer>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, Microsoft.AspNetCore.Hosting.IHostingEnvironment env)
        {
            // A throwaway scope is needed because the context's options are scoped. Disposing the
            // scope at the end of the using disposes the context too.
            using (var serviceScope = app.ApplicationServices.GetService<IServiceScopeFactory>().CreateScope())
            {
                PgCompareContext context = serviceScope.ServiceProvider.GetRequiredService<PgCompareContext>();
                try
                {
                    context.Database.Migrate();
                    // WAL journaling lets readers continue while a write is in progress, and the
                    // setting is stored in the database file.
                    context.Database.ExecuteSql($"PRAGMA journal_mode = WAL;");
                    context.Database.ExecuteSql($"PRAGMA auto_vacuum = FULL;");
                    context.Database.ExecuteSql($"PRAGMA foreign_keys = OFF;");
                }
                catch (Exception ex)
                {
                    // The failure is reported to Sentry and then thrown again, so startup stops
                    // instead of running on an unmigrated database.
                    var sentryLogger = serviceScope.ServiceProvider.GetRequiredService<ISentryLogger>();
                    sentryLogger.LogException(ex);
                    throw ex;
                }
            }

            if (env.IsDevelopment())
                app.UseDeveloperExceptionPage();
            // One worker runs Hangfire jobs one at a time, and scheduled jobs are checked every
            // second.
            var serverOptions = new BackgroundJobServerOptions
            {
                WorkerCount = 1,
                SchedulePollingInterval = TimeSpan.FromSeconds(1)
            };
            app.UseResponseCompression();
            // Turns off Application Insights telemetry for the whole process.
            Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration.Active.DisableTelemetry = true;
            app.UseHangfireServer(serverOptions);
            // With zero attempts, a failed background job is not retried.
            GlobalJobFilters.Filters.Add(new AutomaticRetryAttribute {Attempts = 0});
            app.UseMvc(routes =>
            {
                // For example, api/foo/3 routes to FooController with id 3, and api/foo leaves id
                // unset.
                routes.MapRoute(name: "DefaultApi", template: "api/{controller}/{id?}");
            });

        }        

    }
}
