namespace GalteVel.Output;

/// <summary>
/// How an object differs between source and target.
/// Added: only in the source; Removed: only in the target.
/// </summary>
public enum DiffType
{
    Identical,
    Added,
    Modified,
    Removed
}
