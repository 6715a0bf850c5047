/*
 * Options for a scripts-folder export: the schema names passed to every object getter, and the
 * scripting options used for each create script.
 */
using Scripting.Statements.Create.Table;
using System.Collections.Generic;

namespace ScriptPlanning
{
    public class ScriptsFolderOptions
    {
        public ScriptsFolderOptions()
        {
            SchemaNames = new List<string>();
            ScriptingOptions = new ScriptingOptions();
        }

        /// <summary>
        /// Both lists are set only from within this assembly. Defaults are an empty schema list and
        /// default ScriptingOptions, so neither is null after construction.
        /// </summary>
        public List<string> SchemaNames { get; internal set; }
        public ScriptingOptions ScriptingOptions { get; internal set; }
    }
}
