/*
 * Entity Framework Core context that exposes one table set each for connections, snapshots, schema
 * and data comparisons, deployments, projects and pipeline entities. Model setup stores a
 * snapshot's catalog only as serialized text, so any code that reads a snapshot's catalog depends
 * on that text being present in the Catalog column.
 */
using Comparing;
using Comparison.Comparers;
using Microsoft.EntityFrameworkCore;

namespace DraraVia.Models;

public class PgCompareContext : DbContext
{
	/// <summary>
	/// Receives provider and connection settings from the caller, for example dependency injection
	/// or the design-time factory.
	/// </summary>
	public PgCompareContext(DbContextOptions<PgCompareContext> options)
		: base(options)
	{ }

	public PgCompareContext() { }

	public DbSet<ConnectionDetails> ConnectionDetails { get; set; } = null!;
	public DbSet<Snapshot> Snapshots { get; set; } = null!;
	public DbSet<ComparisonResult> Comparisons { get; internal set; } = null!;
	public DbSet<Deployment> Deployments { get; set; } = null!;
	public DbSet<Project> Projects { get; set; } = null!;

	public DbSet<DataProject> DataProjects { get; set; } = null!;

	public DbSet<ComparisonModel> ComparisonModels { get; set; } = null!;

	public DbSet<DataComparisonResult> DataComparisons { get; internal set; } = null!;
	public DbSet<DataComparisonModel> DataComparisonModels { get; internal set; } = null!;
	public DbSet<DataComparisonDifferenceModel> DataComparisonDifferenceModels { get; internal set; } = null!;

	// Pipeline entities
	public DbSet<Pipeline> Pipelines { get; set; } = null!;
	public DbSet<PipelineStage> PipelineStages { get; set; } = null!;
	public DbSet<PipelineComparison> PipelineComparisons { get; set; } = null!;
	public DbSet<PipelineRun> PipelineRuns { get; set; } = null!;
	public DbSet<PipelineRunStep> PipelineRunSteps { get; set; } = null!;

	protected override void OnModelCreating(ModelBuilder modelBuilder)
	{
		// The serialized property is stored under the column name Catalog, while the Catalog
		// property itself is ignored. As a result, only the text form is saved and loaded, and EF
		// never tries to map the Catalog object itself.
		modelBuilder.Entity<Snapshot>()
			.Property(s => s.SerializedCatalog)
			.HasColumnName("Catalog");
		modelBuilder.Entity<Snapshot>()
			.Ignore(s => s.Catalog);

		// Custom mappings come first and the base implementation is called last.
		base.OnModelCreating(modelBuilder);
	}
}
