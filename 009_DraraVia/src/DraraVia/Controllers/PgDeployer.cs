/*
 * Runs a generated script against PostgreSQL one statement at a time, with optional user pre- and
 * post-deploy SQL spliced in, and reports the outcome as a DeploymentResult instead of throwing.
 * Deploy builds the run list, opens one Npgsql connection and executes each statement on a single
 * reused command, checking the cancel callback before each one. SplitStatements breaks user SQL on
 * semicolons that lie outside quotes, dollar-quoted bodies and comments, using SkipPast to jump
 * over each such span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using DraraVia.Models;

namespace DraraVia.Controllers
{
    public class PgDeployer : IDeployer
    {
        public DeploymentResult Deploy(ScriptResult scriptResult, ConnectionDetails connectionDetails, string databaseName = "",
            Action<string> progressReporter = null, Func<bool> shouldCancel = null, string preDeployScript = null, string postDeployScript = null,
            Action<string> noticeReporter = null)
        {
            // Null callbacks become no-ops so the body can call them unconditionally; by default
            // the run is never cancelled.
            progressReporter ??= _ => { };
            shouldCancel ??= () => false;
            noticeReporter ??= _ => { };

            using var connection = new NpgsqlConnection(connectionDetails.ToConnectionString(databaseName));
            // Server NOTICE messages go to their own callback as they arrive, apart from the
            // progress reports.
            connection.Notice += (_, args) => noticeReporter(args.Notice.MessageText);

            var scriptStatements = scriptResult.GetScriptStatements();

            // The pre-/post-deploy scripts are placed after the first and before the last generated statement.
            var runInjectedScripts = new List<string>();
            // With generated statements [A, B, C, D] the order is A, pre, B, C, post, D; with only
            // [A] it is A, pre, post; with none, only the user scripts run.
            if (scriptStatements.Count > 0)
                runInjectedScripts.Add(scriptStatements[0]);

            if (!string.IsNullOrWhiteSpace(preDeployScript))
                runInjectedScripts.AddRange(SplitStatements(preDeployScript));

            for (var i = 1; i < scriptStatements.Count - 1; i++)
                runInjectedScripts.Add(scriptStatements[i]);

            if (!string.IsNullOrWhiteSpace(postDeployScript))
                runInjectedScripts.AddRange(SplitStatements(postDeployScript));

            if (scriptStatements.Count > 1)
                runInjectedScripts.Add(scriptStatements[^1]);

            try
            {
                // Client certificate support. ProvideClientCertificatesCallback is invoked
                // only when the server requests a client certificate.
                if (!string.IsNullOrWhiteSpace(connectionDetails.CertFile))
                {
                    connection.ProvideClientCertificatesCallback = certs =>
                        certs.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(connectionDetails.CertFile));
                }

                connection.Open();
                using var command = new NpgsqlCommand();
                command.Connection = connection;

                foreach (var statement in runInjectedScripts)
                {
                    // Cancellation is checked before each statement, so a statement already sent
                    // runs to completion before ROLLBACK is issued on the same command.
                    if (shouldCancel())
                    {
                        const string rollback = "ROLLBACK";
                        command.CommandText = rollback;
                        progressReporter(rollback);
                        command.ExecuteNonQuery();

                        return new DeploymentResult
                        {
                            DeploymentStatus = DeploymentStatus.Cancelled,
                            Sql = scriptResult.GetScriptText(),
                            DatabaseName = connection.Database
                        };
                    }

                    // Each statement is reported to the progress callback before it executes, so
                    // the last reported text is the one that failed if execution throws.
                    command.CommandText = statement;
                    progressReporter(statement);
                    command.ExecuteNonQuery();
                }

                return new DeploymentResult
                {
                    DeploymentStatus = DeploymentStatus.Success,
                    Sql = scriptResult.GetScriptText(),
                    DatabaseName = connection.Database
                };
            }
            catch (Exception ex)
            {
                // Any failure, including loading the certificate or opening the connection, ends
                // here; statements that already executed are not undone by this method.
                var script = scriptResult.GetScriptText();
                // The result is returned rather than rethrown, so the underlying error is logged here.
                Console.Error.WriteLine($"[ERROR] Deploy failed: {ex}");
                return new DeploymentResult
                {
                    DeploymentStatus = DeploymentStatus.Fail,
                    ErrorMessage = ex.Message,
                    Sql = script,
                    DatabaseName = connection.Database
                };
            }
        }

        private static IEnumerable<string> SplitStatements(string script)
        {
            var statements = new List<string>();
            var start = 0;
            var i = 0;
            while (i < script.Length)
            {
                var c = script[i];
                // A '$' starts a dollar-quote tag only when not preceded by a letter, digit or
                // underscore; the pattern accepts $$ or a named tag such as $body$.
                var dollarTag = c == '$' && (i == 0 || !(char.IsLetterOrDigit(script[i - 1]) || script[i - 1] == '_'))
                    ? Regex.Match(script.Substring(i), @"^\$([A-Za-z_]\w*)?\$")
                    : Match.Empty;
                // A doubled quote like 'it''s' still ends correctly: the first skip stops after
                // the second quote, which then opens a new skip to the third.
                if (c == '\'' || c == '"')
                    i = SkipPast(script, c.ToString(), i + 1);
                else if (dollarTag.Success)
                    i = SkipPast(script, dollarTag.Value, i + dollarTag.Length);
                else if (c == '-' && i + 1 < script.Length && script[i + 1] == '-')
                    i = SkipPast(script, "\n", i + 2);
                else if (c == '/' && i + 1 < script.Length && script[i + 1] == '*')
                    i = SkipPast(script, "*/", i + 2);
                else
                {
                    // Only semicolons reached here, outside every skipped span, end a statement;
                    // the semicolon itself is dropped.
                    if (c == ';')
                    {
                        statements.Add(script.Substring(start, i - start));
                        start = i + 1;
                    }
                    i++;
                }
            }
            // Text after the last semicolon becomes a final statement even without a terminator.
            statements.Add(script.Substring(start));

            // Trimming and dropping blank pieces means "a;;b;" yields just "a" and "b"; comments
            // inside a statement stay in its text.
            return statements
                .Select(statement => statement.Trim())
                .Where(statement => !string.IsNullOrWhiteSpace(statement));
        }

        private static int SkipPast(string script, string terminator, int from)
        {
            var end = script.IndexOf(terminator, from, StringComparison.Ordinal);
            // An unterminated quote, tag or comment consumes the rest of the script, so everything
            // after it stays in the current statement.
            return end < 0 ? script.Length : end + terminator.Length;
        }
    }
}
