namespace DraraVia.Models;

// The body of a report request (a comparison's or a pipeline run's): the file to write, its format
// ("html", "json", "xlsx", "md", otherwise csv), which statuses to list and whether to add the SQL.
public class CsvOptions
{
	public string Filename { get; set; }
	public string Format { get; set; }
	public bool IncludeIdentical { get; set; }
	public bool IncludeDifferent { get; set; }
	public bool IncludeOnlyInX { get; set; }
	public bool IncludeOnlyInY { get; set; }
	public bool IncludeCreateSQL { get; set; }
	public bool IncludeChangeSQL { get; set; }
}
