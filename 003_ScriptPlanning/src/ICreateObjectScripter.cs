using DatabaseObjects;

namespace ScriptPlanning;

/// <summary>
/// A scripter that knows how to script an object that does not yet exist in the database
/// </summary>
public interface ICreateObjectScripter
{
    /// <summary>
    /// Gets a script to create the object
    /// </summary>
    ScriptStatement GetScript(INameable objectToScript);
}
