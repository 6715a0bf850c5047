/*
 * Adds a nullable TEXT column, SerializedStages, to the PipelineRuns table on upgrade and drops it
 * again on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DraraVia.Migrations
{
    public partial class AddPipelineRunSerializedStages : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing runs need no default and keep null here.
            migrationBuilder.AddColumn<string>(
                name: "SerializedStages",
                table: "PipelineRuns",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards any stage data stored in this column.
            migrationBuilder.DropColumn(
                name: "SerializedStages",
                table: "PipelineRuns");
        }
    }
}
