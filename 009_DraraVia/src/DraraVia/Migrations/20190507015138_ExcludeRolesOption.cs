/*
 * Adds a non-null boolean ExcludeRoles column to the Projects table on upgrade, and removes it,
 * with any stored values, on rollback.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DraraVia.Migrations
{
    public partial class ExcludeRolesOption : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Projects already stored get false, since a non-null column needs a value for each
            // existing row.
            migrationBuilder.AddColumn<bool>(
                name: "ExcludeRoles",
                table: "Projects",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ExcludeRoles",
                table: "Projects");
        }
    }
}
