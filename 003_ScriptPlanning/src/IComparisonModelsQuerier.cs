using Catalogs;

namespace ScriptPlanning;

/// <summary>
/// Knows how to get comparison models
/// </summary>
public interface IComparisonModelsQuerier
{
    /// <summary>
    /// Gets all renamed objects
    /// </summary>
    List<RenamedObject> GetRenamedObjects();

    /// <summary>
    /// The result is nullable because an object may have no rename record.
    /// </summary>
    RenamedObject? GetRenamedInfo(string XName, string XSchema, Oid XOid);
}
