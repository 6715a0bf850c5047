namespace DraraVia.Controllers
{
    /// <summary>
    /// Request for the column list of a CSV file, so the UI can offer real CSV
    /// column names instead of making the user type them by hand.
    /// </summary>
    public class CsvColumnsRequest
    {
        /// <summary>
        /// Defaults to true — most CSV files have a header row.
        /// </summary>
        public bool HasHeader { get; set; } = true;

        public string FilePath { get; set; }

        /// <summary>
        /// Unlike the table config, there is no "," default, so this is null unless it is sent.
        /// </summary>
        public string Delimiter { get; set; }
    }

    /// <summary>
    /// Payload to create a new database with a specific name
    /// </summary>
    public class CreateDatabaseRequest
    {
        public string DatabaseName { get; set; }
    }

    /// <summary>
    /// Request object to read the data-comparison script text of a stored draft.
    /// </summary>
    public class DataScriptTextRequest
    {
        /// <summary>
        /// Draft ids start at 0, so an omitted DraftId still names the first draft.
        /// </summary>
        public int DraftId { get; set; }
    }

    /// <summary>
    /// Request object to run a stored draft against a connection and database.
    /// </summary>
    public class DataScriptRunRequest
    {
        public int DraftId { get; set; }

        public int ConnectionId { get; set; }

        /// <summary>
        /// An empty or null value falls back to whatever the connection details supply.
        /// </summary>
        public string DatabaseName { get; set; }
    }
}
