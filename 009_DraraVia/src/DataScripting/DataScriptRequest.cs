namespace DataScripting;

/// <summary>
/// Which side a data script changes. Forward: X is the source and Y the destination;
/// Reverse: Y is the source and X the destination.
/// </summary>
public enum ScriptDirection
{
    Forward,
    Reverse
}

/// <summary>
/// Request to draft a data script for the rows of a data comparison.
/// </summary>
public class DataScriptRequest
{
    public int DataComparisonResultId { get; set; }

    public ScriptDirection Direction { get; set; }

    public bool IncludeInserts { get; set; }

    public bool IncludeUpdates { get; set; }

    public bool IncludeDeletes { get; set; }

    /// <summary>Ids of the data comparison tables to script; empty means all.</summary>
    public List<int> SelectedTableIds { get; set; } = new List<int>();

    /// <summary>Per table id, the ids of the difference rows to script; a missing or empty list means all.</summary>
    public Dictionary<int, List<int>> SelectedRowIdsPerTable { get; set; } = new Dictionary<int, List<int>>();
}
