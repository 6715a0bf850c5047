/*
 * Adds a non-null 64-bit Duration column to the Comparisons table when applied, and drops it
 * again, with any stored values, when rolled back.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DraraVia.Migrations
{
    public partial class DurationToComparison : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows already in Comparisons are filled with 0, since a non-null column needs a value
            // for each of them.
            migrationBuilder.AddColumn<long>(
                name: "Duration",
                table: "Comparisons",
                nullable: false,
                defaultValue: 0L);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Duration",
                table: "Comparisons");
        }
    }
}
