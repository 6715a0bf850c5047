/*
 * Carries a stage id and its new, possibly null, canvas coordinates.
 */
namespace DraraVia.Models;

public class StagePositionUpdate
{
	public int PipelineStageId { get; set; }
	public double? CanvasX { get; set; }
	public double? CanvasY { get; set; }
}
