using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DraraVia.Models;
using DraraVia.Services;
using WebApplication1.Stdio;

namespace WebApplication1.Http
{
    /// <summary>
    /// HTTP host that forwards every request to the stdio dispatcher and
    /// returns its result as JSON.
    /// </summary>
    public static class HttpHost
    {
        /// <summary>
        /// These settings serialize only the error payloads; successful results are written
        /// unchanged.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
        };

        public static async Task RunAsync(string url, CancellationToken ct = default)
        {
            var services = StdioHost.BuildServiceProvider();

            // The scope, and the context from it, is disposed before serving begins, so this setup
            // does not hold that context open.
            using (var scope = services.CreateScope())
            {
                var db = scope.ServiceProvider.GetRequiredService<PgCompareContext>();
                db.Database.Migrate();
                db.Database.ExecuteSql($"PRAGMA journal_mode = WAL;");
                db.Database.ExecuteSql($"PRAGMA auto_vacuum = FULL;");
                db.Database.ExecuteSql($"PRAGMA foreign_keys = OFF;");
            }

            var dispatcher = new StdioDispatcher(services);

            // The web host reads the listen URLs from this env var, which needs http://host:port;
            // --http takes 8080, :8080 or 127.0.0.1:8080.
            if (!url.Contains("://"))
                url = "http://" + (url.All(char.IsDigit) ? "localhost:" + url : url.StartsWith(":") ? "localhost" + url : url);
            Environment.SetEnvironmentVariable("ASPNETCORE_URLS", url);

            // The variable must be set before this builder is created so that the server picks up
            // the URL.
            var builder = WebApplication.CreateSlimBuilder();
            var app = builder.Build();

            // CORS middleware
            app.Use(async (context, next) =>
            {
                context.Response.Headers["Access-Control-Allow-Origin"] = "*";
                context.Response.Headers["Access-Control-Allow-Methods"] = "GET, POST, PUT, DELETE, PATCH, OPTIONS";
                context.Response.Headers["Access-Control-Allow-Headers"] = "Content-Type, Authorization";

                // Preflight requests get the headers and a 200 here and never reach the
                // dispatcher.
                if (HttpMethods.IsOptions(context.Request.Method))
                {
                    context.Response.StatusCode = 200;
                    return;
                }

                await next();
            });

            // Single catch-all handler that extracts method + path + query from context
            app.Run(async context =>
            {
                string? bodyStr = null;
                // A body is also read when only a Content-Type header is present, which covers
                // requests that send no length.
                if (context.Request.ContentLength > 0 || context.Request.Headers.ContainsKey("Content-Type"))
                {
                    using var reader = new StreamReader(context.Request.Body);
                    bodyStr = await reader.ReadToEndAsync();
                }
                JToken? body = null;
                if (!string.IsNullOrWhiteSpace(bodyStr))
                {
                    // A body that is not valid JSON is dropped silently, and the dispatcher
                    // receives null.
                    try { body = JToken.Parse(bodyStr); } catch { }
                }
                // Repeated keys stay separate, so ?a=1&a=2 yields two pairs, and null values are
                // skipped.
                var query = context.Request.Query
                    .SelectMany(kv => kv.Value.Where(v => v is not null).Select(v => new KeyValuePair<string, string>(kv.Key, v!)));

                try
                {
                    var (result, error) = await dispatcher.DispatchAsync(
                        context.Request.Method,
                        context.Request.Path.Value ?? "/",
                        query, body);

                    context.Response.ContentType = "application/json";
                    if (error != null)
                    {
                        // Every error the dispatcher returns becomes a 404, whatever its cause.
                        context.Response.StatusCode = 404;
                        await context.Response.WriteAsync(JsonConvert.SerializeObject(new { error }, SerializerSettings));
                    }
                    else
                    {
                        context.Response.StatusCode = 200;
                        // The result string is sent as is under the JSON content type.
                        await context.Response.WriteAsync(result);
                    }
                }
                catch (Exception ex)
                {
                    context.Response.ContentType = "application/json";
                    context.Response.StatusCode = 500;
                    await context.Response.WriteAsync(JsonConvert.SerializeObject(new { error = ex.Message }, SerializerSettings));
                }
            });

            Console.Error.WriteLine($"[http] Listening on {url}");

            // Cancelling the token blocks until the app has stopped, which lets the RunAsync below
            // return.
            ct.Register(() => app.StopAsync().GetAwaiter().GetResult());
            await app.RunAsync();
        }
    }
}
