using System.Data;

namespace DataCompare.Sources;

/// <summary>
/// Result of opening a data reader from a source
/// </summary>
public class SourceDataReaderInfo : IDisposable
{
    /// <summary>
    /// The creator must always assign Reader; null! only silences the compiler.
    /// </summary>
    public IDataReader Reader { get; set; } = null!;
    public List<ColumnInfo> Columns { get; set; } = new();
    public long EstimatedRowCount { get; set; } = -1; // -1 if unknown
    
    /// <summary>
    /// Underlying resource that must be disposed (e.g., PostgreSQL connection)
    /// </summary>
    public IDisposable? UnderlyingResource { get; set; }

    /// <summary>
    /// The reader is disposed before its connection. Either may be null; CSV readers have no
    /// UnderlyingResource.
    /// </summary>
    public void Dispose()
    {
        Reader?.Dispose();
        UnderlyingResource?.Dispose();
    }
}
