using System;
using System.Collections.Generic;
using Utils;

namespace DraraVia.Services;

/// <summary>
/// Results come back as object, so their shape is set by the implementation, not this interface.
/// </summary>
public interface IComparisonService
{
    /// <summary>
    /// Get children of a comparison model  
    /// </summary>
    public List<object> GetChildren(Comparison.Comparison comparison);
    
    /// <summary>
    /// Search comparison results across all comparisons
    /// </summary>
    public IEnumerable<object> SearchDifferences(string q, string status, string type);

    // Writes a CSV report of a project comparison's differences to the file at csvOptions.CsvFile.
    void GenerateReport(int comparisonId, Models.CsvOptions csvOptions);
}
