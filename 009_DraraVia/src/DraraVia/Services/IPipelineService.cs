namespace DraraVia.Services;

/// <summary>
/// Example for ReorderStages: ids [7, 3] give stage 7 Position 0 and stage 3 Position 1.
/// </summary>
public interface IPipelineService
{
    // Returns pipelines with their stages embedded.
    object GetAll();

    // Returns a single pipeline with its stages embedded.
    object Get(int id);

    // Creates a new pipeline, stamping createdAt/updatedAt, and returns it.
    DraraVia.Models.Pipeline Create(DraraVia.Models.Pipeline pipeline);

    // Updates the name of an existing pipeline. Throws when the pipeline doesn't exist.
    DraraVia.Models.Pipeline Update(int id, DraraVia.Models.Pipeline pipeline);

    // Deep-copies an existing pipeline: a new pipeline named "<name> Copy" with a copy of
    // its stages (fresh ids). Returns the new pipeline. The copy updates independently.
    DraraVia.Models.Pipeline Duplicate(int id);

    /// <summary>
    /// Removes the pipeline with the given id.
    /// </summary>
    void Delete(int id);

    // All recorded runs for a pipeline, newest first, with their stage runs embedded.
    object GetRuns(int pipelineId);

    // One run with its stage runs, or null when absent.
    object GetRun(int runId);

    /// <summary>
    /// Removes the runs recorded for one pipeline.
    /// </summary>
    void ClearRuns(int pipelineId);

    // Sets a stage's Position to its index in orderedStageIds.
    void ReorderStages(int pipelineId, int[] orderedStageIds);

    // Updates each stage's canvas x/y.
    void UpdateStagePositions(int pipelineId, DraraVia.Models.StagePositionUpdate[] positions);

    // Returns the {pipeline, stage} after mutation.
    object AddStage(int pipelineId, DraraVia.Models.PipelineStage stage);

    // Returns the {pipeline, stage} after deletion.
    object DeleteStage(int pipelineId, int stageId);
}
