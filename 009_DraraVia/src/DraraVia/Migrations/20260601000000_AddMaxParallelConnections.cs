/*
 * Adds a non-null integer column MaxParallelConnections to both Projects and DataProjects in Up,
 * and drops both in Down. The two steps in each method are independent of each other, so their
 * order within the method does not matter.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DraraVia.Models;

#nullable disable

namespace DraraVia.Migrations
{
    /// <summary>
    /// Projects.MaxParallelConnections and DataProjects.MaxParallelConnections, which the model of
    /// AddDataComparisonModelStats holds and no migration of the chain adds.
    /// </summary>
    [DbContext(typeof(PgCompareContext))]
    [Migration("20260601000000_AddMaxParallelConnections")]
    public partial class AddMaxParallelConnections : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 1 fills every existing row, matching DataProject's initialiser of 1
            // and the lowest value GetSnapshotOptions lets through.
            migrationBuilder.AddColumn<int>(
                name: "MaxParallelConnections",
                table: "Projects",
                type: "INTEGER",
                nullable: false,
                defaultValue: 1);

            migrationBuilder.AddColumn<int>(
                name: "MaxParallelConnections",
                table: "DataProjects",
                type: "INTEGER",
                nullable: false,
                defaultValue: 1);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards the stored values, and applying Up again resets every
            // row to 1.
            migrationBuilder.DropColumn(name: "MaxParallelConnections", table: "Projects");
            migrationBuilder.DropColumn(name: "MaxParallelConnections", table: "DataProjects");
        }
    }
}
