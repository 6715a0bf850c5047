/*
 * Entity Framework Core migration that removes four per-project row-ignore flags from the
 * DataProjects table when applied, and re-adds them when rolled back. Up and Down run
 * independently through the migrations runner and share no state.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DraraVia.Migrations
{
    public class RemoveProjectLevelIgnoreRowSettings : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards every value stored in it, so a later rollback cannot
            // restore what projects had set.
            migrationBuilder.DropColumn(
                name: "IgnoreDeletedRows",
                table: "DataProjects");

            migrationBuilder.DropColumn(
                name: "IgnoreDifferentRows",
                table: "DataProjects");

            migrationBuilder.DropColumn(
                name: "IgnoreIdenticalRows",
                table: "DataProjects");

            migrationBuilder.DropColumn(
                name: "IgnoreNewRows",
                table: "DataProjects");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Because the columns are non-nullable, each existing row gets the default: a
            // rolled-back project ignores identical rows but keeps new, different and deleted
            // ones.
            migrationBuilder.AddColumn<bool>(
                name: "IgnoreIdenticalRows",
                table: "DataProjects",
                type: "INTEGER",
                nullable: false,
                defaultValue: true);

            migrationBuilder.AddColumn<bool>(
                name: "IgnoreNewRows",
                table: "DataProjects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IgnoreDifferentRows",
                table: "DataProjects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IgnoreDeletedRows",
                table: "DataProjects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }
    }
}
