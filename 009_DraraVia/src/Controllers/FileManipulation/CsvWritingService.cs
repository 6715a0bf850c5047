/*
 * Writes comparison report rows to a CSV file and can fill in SQL for each row first. Each
 * record's SerializedComparison is deserialized into a ComparisonDto and converted to a
 * comparison. Its X and Y objects are scripted through CreateScriptCreator and ScriptFormatter,
 * and a change script for deploying to X is built through ChangeScriptCreator. The injected
 * creators and formatter are shared by every record written.
 */
using Comparison;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using DatabaseObjects;
using Newtonsoft.Json;
using DraraVia.Dto;
using DraraVia.Models;
using DraraVia.Services;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using ScriptPlanning;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DraraVia.Controllers
{
    public class CsvWritingService
    {

        public CsvWritingService(ICreateScriptCreator createScriptCreator, IScriptFormatter scriptFormatter, IChangeScriptCreator changeScriptCreator)
        {
            CreateScriptCreator = createScriptCreator;
            ScriptFormatter = scriptFormatter;
            ChangeScriptCreator = changeScriptCreator;
        }

        private ICreateScriptCreator CreateScriptCreator { get; }
        private IScriptFormatter ScriptFormatter { get; }
        public IChangeScriptCreator ChangeScriptCreator { get; }

        /// <summary>
        /// Holds one CSV row. SerializedComparison is marked Ignore, so it is input for script
        /// generation and never becomes a column.
        /// </summary>
        public class ReportRecord
        {
            public string ObjectType { get; set; }
            public string ObjectName { get; set; }
            public string XSchemaName { get; set; }
            public string YSchemaName { get; set; }
            public string Status { get; set; }
            public string XCreateSql { get; set; }
            public string YCreateSql { get; set; }
            public string ChangeSql { get; set; }
            [Ignore]
            public string SerializedComparison { get; set; }
        }

        /// <summary>
        /// Returns an empty string for a null object, such as a table present on only one side, so
        /// the CSV cell stays blank.
        /// </summary>
        private string GetCreateScript(ScriptingOptions options, INameable objectToScript)
        {
            {
                if (objectToScript == null)
                {
                    return string.Empty;
                }
                var createScript = CreateScriptCreator.CreateChangeScript(options, objectToScript);
                var result = ScriptFormatter.Format(createScript);
                return result;
            }
        }

        public void WriteCsv(string filename, IEnumerable<ReportRecord> records, ScriptingOptions scriptOptions, bool includeCreateSql=true, bool includeChangeSql=true)
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                ShouldQuote = args =>
                {
                    if (args.Row.Row == 1 || string.IsNullOrEmpty(args.Field))
                    {
                        return false;
                    }
                    if (new List<string> { "ObjectType", "Status" }.Contains(args.Row.HeaderRecord[args.Row.Index]))
                    {
                        return false;
                    }
                    return args.FieldType == typeof(string);
                }
            };

            using (var writer = new StreamWriter(filename))
            {
                // Passing false for leaveOpen means disposing the CsvWriter also disposes the
                // StreamWriter.
                using (var csv = new CsvWriter(writer, config, false))
                {
                    // NextRecord is called before each record, so the header line ends there and
                    // no newline follows the last record.
                    csv.WriteHeader<ReportRecord>();

                    foreach (var record in records)
                    {
                        csv.NextRecord();
                        // SerializedComparison must hold JSON for a ComparisonDto, read with the
                        // model's serialization settings.
                        var comparison = JsonConvert.DeserializeObject<ComparisonDto>(record.SerializedComparison, ComparisonModel.SerializationSettings).ToComparison();

                        // When a flag is false, whatever the record already holds in those columns
                        // is written unchanged.
                        if (includeCreateSql)
                        {
                            record.XCreateSql= GetCreateScript(scriptOptions, comparison.XObject);
                            record.YCreateSql = GetCreateScript(scriptOptions, comparison.YObject);
                        }

                        if(includeChangeSql)
                        {
                            // An empty dependency list is passed, so the change script is built
                            // without catalog dependency information.
                            var change = ChangeScriptCreator.CreateChangeScript(comparison, ScriptingDirection.DeployingToX, new List<Catalogs.PgDepend>(), scriptOptions);
                            record.ChangeSql = ScriptFormatter.Format(change).ScriptText();
                        }
                        

                        csv.WriteRecord<ReportRecord>(record);
                    }
                }
            }
        }
    }
}
