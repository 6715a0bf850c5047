using System;

namespace DraraVia.Presentation
{
  // Where a draft script comes from: the compared databases, when they were compared, when and by which version
  // the script was made.
  public class ScriptMetadata
  {
    public string SourceDatabase { get; set; }
    public string TargetDatabase { get; set; }
    /// <summary>
    /// ComparedAt records the comparison, GeneratedAt the making of the script itself.
    /// </summary>
    public DateTime ComparedAt { get; set; }
    public DateTime GeneratedAt { get; set; }
    public string Version { get; set; }
  }
}
