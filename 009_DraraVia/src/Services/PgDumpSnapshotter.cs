/*
 * Turns a SQL dump file, or a folder of SQL files, into a schema source for comparison. A folder
 * goes straight to the loader. A single file is first checked for the binary pg_dump header; if
 * the header is present, pg_restore converts the file to schema-only plain SQL in a temp file.
 * Lines beginning with a backslash are then dropped, the result is written to another temp file if
 * anything changed, and that file is parsed. Only one temp path is tracked at a time, and the
 * finally block deletes it however the method exits.
 */
using System.Linq;
using PostgreSQLParser;

namespace DraraVia.Services
{
    public class PgDumpSnapshotter
    {
        private readonly SqlSchemaLoader m_Loader = new SqlSchemaLoader();

        public Comparison.Comparers.ISchemaSource TakeSnapshot(string filePath, System.Action<string>? progressReporter = null)
        {
            // Substitutes a no-op reporter so that the later progress calls need no null checks.
            progressReporter ??= _ => { };

            // The folder test runs before the file-exists test, so a directory path never reaches
            // the FileNotFoundException below.
            if (System.IO.Directory.Exists(filePath))
            {
                progressReporter($"Reading folder {System.IO.Path.GetFileName(filePath)}...");
                PostgreSQLParser.SqlSchema dirSchema = m_Loader.LoadFromFolder(filePath);
                progressReporter("Parse complete");
                return new SqlSchemaSource(dirSchema, System.IO.Path.GetFileName(filePath));
            }

            if (!System.IO.File.Exists(filePath))
                throw new System.IO.FileNotFoundException($"SQL file not found: {filePath}", filePath);

            progressReporter($"Reading {System.IO.Path.GetFileName(filePath)}");

            string parseFile = filePath;
            string? tempConvertedFile = null;
            try
            {
                if (IsBinaryDump(parseFile))
                {
                    progressReporter("Detected binary pg_dump format — converting to plain SQL...");
                    var pgRestore = FindPgRestore();
                    if (pgRestore is null)
                        throw new System.InvalidOperationException("pg_restore not found on PATH. Install PostgreSQL client tools to use binary .dump files.");

                    tempConvertedFile = System.IO.Path.GetTempFileName() + ".sql";
                    // "--schema-only" limits pg_restore's output to definitions. The arguments go
                    // through ArgumentList, so paths containing spaces need no quoting. Only a
                    // zero exit code counts as success.
                    var exitCode = RunProcess(pgRestore, "--schema-only", "-f", tempConvertedFile, parseFile);
                    if (exitCode != 0)
                        throw new System.InvalidOperationException("pg_restore conversion failed. Ensure the file is a valid pg_dump binary archive.");

                    parseFile = tempConvertedFile;
                    progressReporter("Conversion complete");
                }

                // Strip psql metacommands (\restrict, \connect, \., etc.) that the parser doesn't handle.
                var sqlText = System.IO.File.ReadAllText(parseFile);
                var cleaned = StripMetacommands(sqlText);
                // Splitting and rejoining on '\n' reproduces the text exactly when no line was
                // removed. In that case the current file is parsed as is and no cleaned copy is
                // written.
                if (cleaned != sqlText)
                {
                    var tempCleanedFile = System.IO.Path.GetTempFileName() + ".sql";
                    System.IO.File.WriteAllText(tempCleanedFile, cleaned);
                    // The converted file is deleted before its path is overwritten, because the
                    // finally block only deletes the path held last.
                    if (tempConvertedFile != null) System.IO.File.Delete(tempConvertedFile);
                    tempConvertedFile = tempCleanedFile;
                    parseFile = tempCleanedFile;
                }

                progressReporter("Parsing SQL...");
                PostgreSQLParser.SqlSchema schema = m_Loader.LoadFromFile(parseFile);
                progressReporter("Parse complete");
                // The schema is labelled with the caller's file name, not the temp file that was
                // actually parsed.
                return new SqlSchemaSource(schema, System.IO.Path.GetFileName(filePath));
            }
            finally
            {
                // The existence check covers a temp path that was assigned but whose file was
                // never written or was already deleted.
                if (tempConvertedFile != null && System.IO.File.Exists(tempConvertedFile))
                    System.IO.File.Delete(tempConvertedFile);
            }
        }

        /// <summary>
        /// Compares the first five bytes with the characters P, G, D, M, P. A file shorter than
        /// five bytes is treated as plain SQL.
        /// </summary>
        private static bool IsBinaryDump(string path)
        {
            using var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            var header = new byte[5];
            return fs.Read(header, 0, 5) == 5 && header[0] == 'P' && header[1] == 'G' && header[2] == 'D' && header[3] == 'M' && header[4] == 'P';
        }

        /// <summary>
        /// Each PATH entry is searched for pg_restore.exe and then for pg_restore. An unset PATH
        /// yields one empty entry, so the bare file names are checked relative to the current
        /// directory. As a fallback, only the subfolder with the highest numeric name under the
        /// default install root is checked: with folders "13", "16" and "data" (ranked 13, 16 and
        /// 0), just "16\bin" is tried.
        /// </summary>
        private static string? FindPgRestore()
        {
            var pathDirs = (System.Environment.GetEnvironmentVariable("PATH") ?? "")
                .Split(System.IO.Path.PathSeparator);
            foreach (var dir in pathDirs)
            {
                var candidate = System.IO.Path.Combine(dir, "pg_restore.exe");
                if (System.IO.File.Exists(candidate)) return candidate;
                candidate = System.IO.Path.Combine(dir, "pg_restore");
                if (System.IO.File.Exists(candidate)) return candidate;
            }

            // Common Windows installer locations
            var defaultRoot = @"C:\Program Files\PostgreSQL";
            if (System.IO.Directory.Exists(defaultRoot))
            {
                var version = System.IO.Directory.GetDirectories(defaultRoot)
                    .Select(d => (Path: d, Ver: int.TryParse(System.IO.Path.GetFileName(d), out var v) ? v : 0))
                    .OrderByDescending(x => x.Ver)
                    .Select(x => x.Path)
                    .FirstOrDefault();
                if (version != null)
                {
                    var candidate = System.IO.Path.Combine(version, "bin", "pg_restore.exe");
                    if (System.IO.File.Exists(candidate)) return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Standard error is read to the end before WaitForExit so the child cannot stall on a full
        /// pipe. The text read is discarded, and only the exit code is returned.
        /// </summary>
        private static int RunProcess(string exe, params string[] args)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(exe)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            foreach (var arg in args)
                psi.ArgumentList.Add(arg);
            using var proc = System.Diagnostics.Process.Start(psi)!;
            proc.StandardError.ReadToEnd();
            proc.WaitForExit();
            return proc.ExitCode;
        }

        /// <summary>
        /// Lines whose first non-whitespace character is a backslash are removed. Because the text
        /// is split on '\n' only, lines in CRLF text keep their trailing '\r'.
        /// </summary>
        private static string StripMetacommands(string sql)
        {
            var lines = sql.Split('\n');
            return string.Join('\n', lines.Where(l => !l.TrimStart().StartsWith('\\')));
        }
    }
}
