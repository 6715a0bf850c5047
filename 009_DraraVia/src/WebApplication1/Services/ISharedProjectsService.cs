/*
 * Declares token-based sharing of projects and comparisons: reading shared projects, their
 * comparisons and differences, building scripts for a difference, and starting, updating or
 * stopping sharing.
 */
using System.Collections.Generic;
using DraraVia.Models;

namespace DraraVia.Services
{
    public interface ISharedProjectsService
    {
        SharedProject GetProject(string projectToken);
        List<SharedProject> GetProjects(List<string> sharedProjectsTokens);
        List<ComparisonResult> GetComparisons(string projectToken);
        List<ComparisonModel> GetComparisonDifferences(string projectToken, int comparisonId);
        bool StopSharingProject(Project project);
        bool ShareComparison(Project project, ComparisonResult comparison, IEnumerable<ComparisonModel> differences);
        bool StopSharingComparison(Project project, ComparisonResult comparison);
        bool TryUpdateProject(Project project);
        /// <summary>
        /// The two overloads identify the difference differently. This one uses optional object ids
        /// from each side, and the next one uses the difference id.
        /// </summary>
        object GetComparisonDifferenceCreateScript(string projectToken, int comparisonId, uint? xOid, uint? yOid);
        object GetComparisonDifferenceCreateScript(string projectToken, int comparisonId, int differenceId);
        object GetComparisonDifferenceChangeScript(string projectToken, int comparisonId, int differenceId);
    }
}
