using System;
using System.Data.Common;

public class Query
{
    public Query(string queryText, Action<Exception> handleException = null)
    {
        QueryText = queryText;
        // With no handler given, exceptions are rethrown, so failures surface unless a caller
        // supplies its own handler.
        HandleException = handleException ?? (e => throw e);
    }

    public string QueryText { get; private set; }
    /// <summary>
    /// If set will skip execution of the query (for write commands).
    /// </summary>
    public bool NoOp { get; set; }
    public Action<Exception> HandleException { get; }
}
