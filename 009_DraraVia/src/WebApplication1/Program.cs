/*
 * Entry point that starts the ASP.NET Core host on a fixed loopback port. Logging depends on the
 * environment: production sends a Sentry startup event, other environments log to the console, and
 * a file log can be turned on.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SharpRaven;
using SharpRaven.Data;


namespace WebApplication1
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // The OR adds TLS 1.1 and 1.2 to the protocols already enabled for outgoing
            // connections rather than replacing them.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            BuildWebHost(args).Run();
        }

        public static IWebHost BuildWebHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>()
                .UseKestrel(options =>
                {
                    // Binding only to loopback keeps the server reachable from this machine alone,
                    // on port 63528.
                    options.Listen(IPAddress.Loopback, 63528);
                })
                .ConfigureLogging((hostingContext, builder) =>
                {
                    if (hostingContext.HostingEnvironment.IsProduction())
                    {
                            // Any failure while sending the startup event is swallowed so
                            // reporting cannot stop the host; the returned task is not awaited.
                            try
                            {
                                var client = new RavenClient("https://YOUR_SENTRY_KEY@sentry.io/YOUR_PROJECT_ID");
                                client.CaptureAsync(new SentryEvent("PrivoTro started up"));
                            }
                            catch (Exception e)
                            {}
                    }
                    else
                        builder.AddConsole();

                    var loggingEnabledEnvVar = System.Environment.GetEnvironmentVariable("PGCOMPARE_LOGGING_ENABLED");
                    // File logging stays off unless the variable is set. bool.Parse accepts only
                    // true or false in any case, so any other value throws here.
                    if (string.IsNullOrWhiteSpace(loggingEnabledEnvVar) || !bool.Parse(loggingEnabledEnvVar))
                        return;

                    var environmentLogFolder = System.Environment.GetEnvironmentVariable("PGCOMPARE_LOG_FOLDER");
                    string logFolder = environmentLogFolder ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "PrivoTro", "Logs");
                    string logFileName = Path.Combine(logFolder, "privotro-{Date}.txt");

                    builder.AddFile(logFileName.ToString());

                })
                .Build();
    }
}
