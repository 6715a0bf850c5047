namespace Scripting.ScriptableDatabaseObjects.Interfaces
{
    /// <summary>
    /// A database as the scripting side sees it (003's ScriptableDatabase implements it and hands it to CreateDatabaseStatement).
    /// </summary>
    public interface IDatabase : DatabaseObjects.IDatabase
    {
    }
}
