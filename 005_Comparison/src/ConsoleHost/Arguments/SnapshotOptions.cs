/*
 * Settings for taking a snapshot. The constructor sets the defaults: partitions ignored, tables
 * included, both LIKE filters empty, one parallel connection and a fresh object-type filter.
 */
using Comparison;

namespace Comparison.Comparers;

public class SnapshotOptions
{
    public SnapshotOptions()
    {
        IgnoreTablePartitions = true;
        ExcludeTablesLike = string.Empty;
        IncludeTablesLike = string.Empty;
        IncludeTables = true;
        MaxParallelConnections = 1;
        ObjectsToInclude = new ObjectTypeFilterOptions();
    }
    
    public bool IgnoreTablePartitions { get; set; }
    public bool IncludeTables { get; set; }

    public string ExcludeTablesLike { get; set; }

    public string IncludeTablesLike { get; set; }
    public ObjectTypeFilterOptions ObjectsToInclude { get; set; }
    public int MaxParallelConnections { get; set; }
}
