namespace DraraVia.Models;

/// <summary>
/// The body of POST /api/comparisons/{id}/report and /api/pipelineruns/{id}/report: the file to write, its
/// format ("html", "json", "xlsx", "md", otherwise csv) and which differences (and SQL) it holds.
/// </summary>
public class CsvOptions
{
    /// <summary>
    /// The Include flags pick which differences go into the file. IncludeCreateSQL and
    /// IncludeChangeSQL add the SQL.
    /// </summary>
    public string Filename { get; set; }
    public string Format { get; set; }
    public bool IncludeIdentical { get; set; }
    public bool IncludeDifferent { get; set; }
    public bool IncludeOnlyInX { get; set; }
    public bool IncludeOnlyInY { get; set; }
    public bool IncludeCreateSQL { get; set; }
    public bool IncludeChangeSQL { get; set; }
}
