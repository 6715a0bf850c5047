/*
 * Adds a required boolean IgnoreIdenticalRows column to the DataProjects table when applied, and
 * drops it when rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace DraraVia.Migrations
{
    public partial class AddIgnoreIdenticalRowsOption : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so rows already in the table need a value; they all get
            // false.
            migrationBuilder.AddColumn<bool>(
                name: "IgnoreIdenticalRows",
                table: "DataProjects",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored IgnoreIdenticalRows values are lost on rollback.
            migrationBuilder.DropColumn(
                name: "IgnoreIdenticalRows",
                table: "DataProjects");
        }
    }
}
