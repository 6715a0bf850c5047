/*
 * Declares getting the delta between two comparisons within a project.
 */
using DraraVia.Dto;

namespace DraraVia.Services;

public interface IComparisonDeltaService
{
    public ComparisonDeltaDto GetDelta(int comparisonAId, int comparisonBId, int projectId);
}
