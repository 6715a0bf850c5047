/*
 * Collects candidate PostgreSQL connections from five local sources, in a fixed order: service
 * file, environment variables, Windows registry, password file and Unix socket directory. Each
 * source appends to one shared list. Each source except the environment variables catches its own
 * errors for the reads it attempts, so a failure there does not stop the sources that follow.
 * Detect then keeps the first entry for each host, port and user combination, compared
 * case-insensitively, so earlier sources win ties. Passwords come only from the service file,
 * PGPASSWORD and the password file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using DraraVia.Models;

namespace DraraVia.Services
{
    /// <summary>
    /// Scans the local machine for PostgreSQL connection sources:
    ///   pg_service.conf, environment variables, Windows registry,
    ///   .pgpass / pgpass.conf, and Linux/macOS Unix domain sockets.
    /// Only local paths are accessed — no network scanning.
    /// </summary>
    public class PgEnvironmentDetector : IPgEnvironmentDetector
    {
        /// <summary>
        /// The call order sets precedence in the de-duplication below. Moving a source earlier lets
        /// its entries, names and passwords replace those of later sources.
        /// </summary>
        public List<DetectedConnection> Detect()
        {
            var results = new List<DetectedConnection>();

            DetectFromServiceFile(results);
            DetectFromEnvVars(results);
            DetectFromRegistry(results);
            DetectFromPgPass(results);
            DetectFromUnixSocket(results);

            // De-duplicate by Host:Port:Username, then re-number.
            var seen    = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            var deduped = new List<DetectedConnection>();
            foreach (var r in results)
            {
                // For example, a pg_service entry "db1:5432:app" and a pgpass line giving
                // "DB1:5432:APP" collapse into the pg_service entry, which keeps its section name.
                // A socket entry with an empty user never matches a registry entry, because
                // registry users default to "postgres".
                var key = $"{r.Host}:{r.Port}:{r.Username}";
                if (seen.Add(key)) deduped.Add(r);
            }
            // Ids are assigned only after de-duplication, so they run from zero without gaps and
            // equal list positions.
            for (int i = 0; i < deduped.Count; i++) deduped[i].Id = i;
            return deduped;
        }

        // ── pg_service.conf ───────────────────────────────────────────────────

        private static void DetectFromServiceFile(List<DetectedConnection> results)
        {
            // Candidate paths in priority order: PGSERVICEFILE, then .pg_service.conf in the user
            // profile, then a per-platform shared path.
            var paths = new List<string>();

            var env = Environment.GetEnvironmentVariable("PGSERVICEFILE");
            if (!string.IsNullOrEmpty(env)) paths.Add(env);

            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            paths.Add(Path.Combine(userProfile, ".pg_service.conf"));

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                paths.Add(Path.Combine(appData, "postgresql", "pg_service.conf"));
            }
            else
            {
                paths.Add("/etc/pg_service.conf");
            }

            foreach (var path in paths)
            {
                if (!File.Exists(path)) continue;
                // Returns after the first existing file whether or not reading it succeeds, so
                // later candidate paths are never consulted.
                try   { ParseServiceFile(File.ReadAllLines(path), results); return; }
                catch { return; }
            }
        }

        /// <summary>
        /// Parses INI-style sections. Each [name] header starts an entry named after it, and
        /// key=value lines fill that entry. Lines before the first header are ignored, and entries
        /// that end without a host are dropped.
        /// </summary>
        private static void ParseServiceFile(string[] lines, List<DetectedConnection> results)
        {
            DetectedConnection? current = null;

            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (string.IsNullOrEmpty(line) || line[0] == '#' || line[0] == ';') continue;

                // A new header flushes the previous entry. The check after the loop flushes the
                // last one.
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    if (current is not null && !string.IsNullOrEmpty(current.Host))
                        results.Add(current);

                    current = new DetectedConnection
                    {
                        Source         = "pg_service",
                        SourceLabel    = "pg_service.conf",
                        SuggestedName  = line[1..^1].Trim(),
                        Port           = "5432",
                    };
                }
                else if (current is not null)
                {
                    var eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    // The line is split at the first '=', so values may contain '='. For example,
                    // "password=a=b" gives the key "password" and the value "a=b". Keys are
                    // lower-cased, and unrecognised keys are ignored.
                    var key = line[..eq].Trim().ToLowerInvariant();
                    var val = line[(eq + 1)..].Trim();
                    switch (key)
                    {
                        case "host":     current.Host     = val; break;
                        // The port is stored as raw text without validation, replacing the "5432"
                        // default set at the header.
                        case "port":     current.Port     = val; break;
                        case "user":     current.Username = val; break;
                        case "password": current.Password = val; break;
                        case "dbname":   current.Database = val; break;
                    }
                }
            }

            if (current is not null && !string.IsNullOrEmpty(current.Host))
                results.Add(current);
        }

        // ── Environment variables ─────────────────────────────────────────────

        private static void DetectFromEnvVars(List<DetectedConnection> results)
        {
            var host = Environment.GetEnvironmentVariable("PGHOST");
            var port = Environment.GetEnvironmentVariable("PGPORT");
            var user = Environment.GetEnvironmentVariable("PGUSER");
            var pass = Environment.GetEnvironmentVariable("PGPASSWORD");
            var db   = Environment.GetEnvironmentVariable("PGDATABASE");

            // PGPASSWORD alone does not create an entry; at least one of host, user, database or
            // port must be set.
            if (string.IsNullOrEmpty(host) && string.IsNullOrEmpty(user) &&
                string.IsNullOrEmpty(db)   && string.IsNullOrEmpty(port)) return;

            // A missing host or port falls back to "localhost" or "5432". A missing user, password
            // or database becomes an empty string.
            results.Add(new DetectedConnection
            {
                Source        = "env_vars",
                SourceLabel   = "Environment variables",
                SuggestedName = "Local (env vars)",
                Host          = string.IsNullOrEmpty(host) ? "localhost" : host!,
                Port          = string.IsNullOrEmpty(port) ? "5432"      : port!,
                Username      = user ?? "",
                Password      = pass ?? "",
                Database      = db   ?? "",
            });
        }

        // ── Windows registry ──────────────────────────────────────────────────

        private static void DetectFromRegistry(List<DetectedConnection> results)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;
            try
            {
                // Only machine-wide installations under HKEY_LOCAL_MACHINE are read; a missing key
                // returns with no entries added.
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PostgreSQL\Installations");
                if (key is null) return;

                foreach (var subName in key.GetSubKeyNames())
                {
                    try
                    {
                        using var sub = key.OpenSubKey(subName);
                        if (sub is null) continue;

                        // A missing Port value defaults to "5432" and a missing Super User value
                        // to "postgres".
                        var portVal     = sub.GetValue("Port")?.ToString()       ?? "5432";
                        var superUser   = sub.GetValue("Super User")?.ToString() ?? "postgres";

                        // Takes the trailing digits of the subkey name; for example,
                        // "postgresql-x64-16" gives "16". A name without trailing digits is used
                        // whole.
                        var versionMatch = Regex.Match(subName, @"\d+$");
                        var version     = versionMatch.Success ? versionMatch.Value : subName;

                        results.Add(new DetectedConnection
                        {
                            Source        = "registry",
                            SourceLabel   = "Installed PostgreSQL",
                            SuggestedName = $"PostgreSQL {version} (Local)",
                            Host          = "localhost",
                            Port          = portVal,
                            Username      = superUser,
                        });
                    }
                    catch { /* skip unreadable sub-keys */ }
                }
            }
            catch { /* registry key absent */ }
        }

        // ── .pgpass / pgpass.conf ─────────────────────────────────────────────

        private static void DetectFromPgPass(List<DetectedConnection> results)
        {
            // PGPASSFILE overrides the per-platform default path.
            var pgPassEnv = Environment.GetEnvironmentVariable("PGPASSFILE");
            string pgPassPath;

            if (!string.IsNullOrEmpty(pgPassEnv))
                pgPassPath = pgPassEnv;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                pgPassPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "postgresql", "pgpass.conf");
            else
                pgPassPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pgpass");

            if (!File.Exists(pgPassPath)) return;

            try
            {
                var pgPassSeen = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                foreach (var raw in File.ReadAllLines(pgPassPath))
                {
                    var line = raw.Trim();
                    if (string.IsNullOrEmpty(line) || line[0] == '#') continue;

                    // Fields are host:port:database:user:password. Everything after the fourth
                    // colon is rejoined as the password, so "h:5432:db:u:p:q" yields the password
                    // "p:q".
                    var parts = line.Split(':');
                    if (parts.Length < 5) continue;

                    var phost = parts[0].Trim();
                    var pport = parts[1].Trim();
                    var pdb   = parts[2].Trim();
                    var puser = parts[3].Trim();
                    var ppass = string.Join(":", parts[4..]).Trim();

                    // Lines with a wildcard host or user are skipped. A wildcard port becomes
                    // "5432", and a wildcard database becomes empty.
                    if (phost == "*" || puser == "*") continue; // skip wildcards

                    // This key matches Detect's key format. Later lines for another database with
                    // the same host, port and user are dropped here, so the first line's database
                    // and password are kept.
                    var key = $"{phost}:{(pport == "*" ? "5432" : pport)}:{puser}";
                    if (pgPassSeen.Add(key))
                        results.Add(new DetectedConnection
                        {
                            Source        = "pgpass",
                            SourceLabel   = ".pgpass",
                            SuggestedName = $"{puser}@{phost}",
                            Host          = phost,
                            Port          = pport == "*" ? "5432" : pport,
                            Username      = puser,
                            Password      = ppass,
                            Database      = pdb == "*" ? "" : pdb,
                        });
                }
            }
            catch { /* ignore */ }
        }

        // ── Unix domain sockets ───────────────────────────────────────────────

        private static void DetectFromUnixSocket(List<DetectedConnection> results)
        {
            // Only this one fixed directory is scanned, and only on non-Windows platforms.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;

            const string socketDir = "/var/run/postgresql";
            if (!Directory.Exists(socketDir)) return;

            try
            {
                foreach (var file in Directory.GetFiles(socketDir))
                {
                    var name = Path.GetFileName(file);
                    // PostgreSQL socket files: .s.PGSQL.5432
                    var m = Regex.Match(name, @"^\.s\.PGSQL\.(\d+)$");
                    if (!m.Success) continue;

                    var port = m.Groups[1].Value;
                    // Host is "localhost" and the user is empty; the socket's existence supplies
                    // only the port.
                    results.Add(new DetectedConnection
                    {
                        Source        = "socket",
                        SourceLabel   = "Local socket",
                        SuggestedName = $"Local PostgreSQL (port {port})",
                        Host          = "localhost",
                        Port          = port,
                        Username      = "",
                    });
                }
            }
            catch { /* ignore */ }
        }
    }
}
