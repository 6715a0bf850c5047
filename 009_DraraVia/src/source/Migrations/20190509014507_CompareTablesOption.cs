/*
 * Adds a CompareTables flag to Projects, with every existing project starting at true; Down drops
 * the column and its values.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace DraraVia.Migrations
{
    public partial class CompareTablesOption : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-null, so the default is what fills it for rows that already exist.
            migrationBuilder.AddColumn<bool>(
                name: "CompareTables",
                table: "Projects",
                nullable: false,
                defaultValue: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "CompareTables",
                table: "Projects");
        }
    }
}
