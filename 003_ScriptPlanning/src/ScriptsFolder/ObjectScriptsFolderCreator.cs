/*
 * Writes one .sql create script for each object of type T found in a catalog. The objects-getter
 * delegate supplies object creators filtered by the option's schema names. The directory-getter
 * delegate picks each object's subfolder. A shared script creator and formatter turn each object
 * into text. A file name that already exists gets a numeric suffix, so objects that sanitize to
 * the same name do not overwrite one another.
 */
using Catalogs;
using Comparison.Comparers;
using DatabaseObjects;
using Scripting;
using Scripting.Formatting;
using System;
using System.Collections.Generic;
using System.IO;

namespace ScriptPlanning
{
    public class ObjectScriptsFolderCreator<T> : IObjectScriptsFolderCreator where T : INameable
    {
        public ObjectScriptsFolderCreator(
            Func<PgCatalog, List<string>, List<DatabaseObjectCreator<T>>> objectsGetter,
            Func<INameable, string> objectDirectoryGetter,
            string progressMessage = "")
        {
            ObjectsGetter = objectsGetter;
            ObjectDirectoryGetter = objectDirectoryGetter;
            ProgressMessage = progressMessage;
        }

        private Func<PgCatalog, List<string>, List<DatabaseObjectCreator<T>>> ObjectsGetter { get; }
        private Func<INameable, string> ObjectDirectoryGetter { get; }
        private string ProgressMessage { get; }

        public void Create(PgCatalog pgCatalog,
            ScriptsFolderOptions scriptsFolderOptions,
            DirectoryInfo outputDirectory,
            Action<string> progressReporter)
        {
            // A null reporter becomes a no-op, so the call on the next line cannot fail for lack
            // of a reporter.
            progressReporter ??= s => { };
            // The message is reported once, before any objects are fetched or written.
            progressReporter(ProgressMessage);

            List<DatabaseObjectCreator<T>> objectCreators =
                ObjectsGetter(pgCatalog, scriptsFolderOptions.SchemaNames);

            PgCreateScriptCreator createScriptCreator = new PgCreateScriptCreator();
            PgScriptFormatter formatter = new PgScriptFormatter();

            objectCreators.ForEach(dbObject =>
            {
                T dbObjectCreated = dbObject.CreateObject();
                string eachObjectDirectoryName = ObjectDirectoryGetter(dbObjectCreated);

                // A blank directory name writes the file straight into the output directory. Any
                // other name becomes a nested subdirectory, created as needed.
                DirectoryInfo eachObjectDirectory = string.IsNullOrWhiteSpace(eachObjectDirectoryName)
                    ? outputDirectory
                    : outputDirectory.CreateSubdirectory(eachObjectDirectoryName);

                ScriptStatement script = createScriptCreator.CreateChangeScript(scriptsFolderOptions.ScriptingOptions, dbObjectCreated);
                string formattedScript = formatter.Format(script);

                string sanitizedFileName = ScriptsFolderCreator.SanitizeFileName(dbObjectCreated.Name);
                string eachObjectFileName = Path.Combine(eachObjectDirectory.FullName, sanitizedFileName + ".sql");

                // Suffixes start at 1. If "orders.sql" already exists, the next object named
                // orders gets "orders_1.sql", then "orders_2.sql", in the getter's order.
                int counter = 1;
                while (File.Exists(eachObjectFileName))
                {
                    eachObjectFileName = Path.Combine(eachObjectDirectory.FullName, $"{sanitizedFileName}_{counter}.sql");
                    counter++;
                }

                File.WriteAllText(eachObjectFileName, formattedScript);
            });
        }
    }
}
