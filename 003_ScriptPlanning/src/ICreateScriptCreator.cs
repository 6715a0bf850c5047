/*
 * Declares one operation that produces a statement for an object under scripting options.
 */
using DatabaseObjects;
using Scripting.Statements.Create.Table;

namespace ScriptPlanning;

public interface ICreateScriptCreator
{
    ScriptStatement CreateChangeScript(ScriptingOptions scriptingOptions, INameable objectToScript);
}
