/*
 * Adds two nullable TEXT columns, XLabel and YLabel, to the PipelineRunSteps table when applied,
 * and drops both when rolled back, so the schema matches the PipelineRunStep entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DraraVia.Models;

#nullable disable

namespace DraraVia.Migrations
{
    /// <inheritdoc />
    public partial class AddPipelineRunStepLabels : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so rows already in the table get null labels instead of
            // failing the column add.
            migrationBuilder.AddColumn<string>(
                name: "XLabel",
                table: "PipelineRunSteps",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "YLabel",
                table: "PipelineRunSteps",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any label values already stored in them.
            migrationBuilder.DropColumn(
                name: "XLabel",
                table: "PipelineRunSteps");

            migrationBuilder.DropColumn(
                name: "YLabel",
                table: "PipelineRunSteps");
        }
    }
}
