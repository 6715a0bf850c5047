/*
 * Adds nullable canvas coordinates to pipeline stages and a comparisons table whose rows belong to
 * a pipeline, then fills that table by pairing each existing stage with the next stage of the same
 * pipeline. Down drops the table and both columns again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DraraVia.Migrations
{
    /// <inheritdoc />
    public partial class AddPipelineComparisons : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing stage rows need no value and stay valid.
            migrationBuilder.AddColumn<double>(
                name: "CanvasX",
                table: "PipelineStages",
                type: "REAL",
                nullable: true);

            migrationBuilder.AddColumn<double>(
                name: "CanvasY",
                table: "PipelineStages",
                type: "REAL",
                nullable: true);

            // XStageId and YStageId get no foreign key here; only PipelineId is constrained.
            migrationBuilder.CreateTable(
                name: "PipelineComparisons",
                columns: table => new
                {
                    PipelineComparisonId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PipelineId = table.Column<int>(type: "INTEGER", nullable: false),
                    XStageId = table.Column<int>(type: "INTEGER", nullable: false),
                    YStageId = table.Column<int>(type: "INTEGER", nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    Label = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PipelineComparisons", x => x.PipelineComparisonId);
                    // Cascade means deleting a pipeline also deletes its comparison rows.
                    table.ForeignKey(
                        name: "FK_PipelineComparisons_Pipelines_PipelineId",
                        column: x => x.PipelineId,
                        principalTable: "Pipelines",
                        principalColumn: "PipelineId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_PipelineComparisons_PipelineId",
                table: "PipelineComparisons",
                column: "PipelineId");

            // Must run after CreateTable. Stages are numbered per pipeline by Order, with
            // PipelineStageId breaking ties, and row n is joined to row n+1. For example, stages
            // A, B and C (rn 1, 2, 3) give A→B with Order 0 and B→C with Order 1. A pipeline with
            // a single stage gets no rows. "Order" is quoted because ORDER is an SQL keyword.
            migrationBuilder.Sql(@"
                INSERT INTO PipelineComparisons (PipelineId, XStageId, YStageId, ""Order"", Label)
                SELECT x.PipelineId, x.PipelineStageId, y.PipelineStageId, x.rn - 1, NULL
                FROM (
                    SELECT PipelineStageId, PipelineId,
                           ROW_NUMBER() OVER (PARTITION BY PipelineId ORDER BY ""Order"", PipelineStageId) AS rn
                    FROM PipelineStages
                ) x
                JOIN (
                    SELECT PipelineStageId, PipelineId,
                           ROW_NUMBER() OVER (PARTITION BY PipelineId ORDER BY ""Order"", PipelineStageId) AS rn
                    FROM PipelineStages
                ) y ON y.PipelineId = x.PipelineId AND y.rn = x.rn + 1;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards both the backfilled and any later comparison rows.
            migrationBuilder.DropTable(
                name: "PipelineComparisons");

            // Any stored canvas positions are lost.
            migrationBuilder.DropColumn(
                name: "CanvasX",
                table: "PipelineStages");

            migrationBuilder.DropColumn(
                name: "CanvasY",
                table: "PipelineStages");
        }
    }
}
