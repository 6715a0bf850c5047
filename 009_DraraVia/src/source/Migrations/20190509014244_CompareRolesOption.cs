/*
 * Turns the Projects ExcludeRoles flag into CompareRoles by renaming the column and negating every
 * row, so a project that excluded roles now has CompareRoles false.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace DraraVia.Migrations
{
    public partial class CompareRolesOption : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn("ExcludeRoles", "Projects", "CompareRoles");
            migrationBuilder.Sql("UPDATE \"Projects\" SET \"CompareRoles\" = NOT \"CompareRoles\"");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Negate first, while the column still has its new name, then rename it back.
            migrationBuilder.Sql("UPDATE \"Projects\" SET \"CompareRoles\" = NOT \"CompareRoles\"");
            migrationBuilder.RenameColumn("CompareRoles", "Projects", "ExcludeRoles");
        }
    }
}
