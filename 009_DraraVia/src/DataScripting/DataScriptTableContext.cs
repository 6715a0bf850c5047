namespace DataScripting;

/// <summary>
/// The destination table of a data script: its schema, name, compared columns (in the order of the
/// row differences' column values) and key columns.
/// </summary>
public class DataScriptTableContext
{
    public string SchemaName { get; set; }

    public string TableName { get; set; }

    public List<ColumnDescriptor> Columns { get; set; } = new List<ColumnDescriptor>();

    public List<string> KeyColumnNames { get; set; } = new List<string>();
}

public class ColumnDescriptor
{
    public string Name { get; set; }

    public string DataType { get; set; }
}
