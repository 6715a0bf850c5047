using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DraraVia.Models;

#nullable disable

namespace DraraVia.Migrations
{
    /// <summary>
    /// The data-comparison tables, which AddIgnoreIdenticalRowsOption (the next migration) already alters: no
    /// migration of the chain created them.
    /// </summary>
    [DbContext(typeof(PgCompareContext))]
    [Migration("20200521000000_AddDataComparisons")]
    public partial class AddDataComparisons : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "DataComparisonDifferenceModels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DataComparisonModelId = table.Column<int>(type: "INTEGER", nullable: false),
                    SerializedComparison = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DataComparisonDifferenceModels", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DataComparisonModels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DataComparisonResultId = table.Column<int>(type: "INTEGER", nullable: false),
                    DifferenceObjectType = table.Column<string>(type: "TEXT", nullable: true),
                    Duration = table.Column<long>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    SerliazedDataComparison = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    X = table.Column<uint>(type: "INTEGER", nullable: true),
                    XSchema = table.Column<string>(type: "TEXT", nullable: true),
                    Y = table.Column<uint>(type: "INTEGER", nullable: true),
                    YSchema = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DataComparisonModels", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "DataProjects",
                columns: table => new
                {
                    DataProjectId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    XConnectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    XDatabaseToCompare = table.Column<string>(type: "TEXT", nullable: true),
                    XSchemaToCompare = table.Column<string>(type: "TEXT", nullable: true),
                    YConnectionId = table.Column<int>(type: "INTEGER", nullable: false),
                    YDatabaseToCompare = table.Column<string>(type: "TEXT", nullable: true),
                    YSchemaToCompare = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DataProjects", x => x.DataProjectId);
                });

            migrationBuilder.CreateTable(
                name: "DataComparisons",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DataProjectId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Duration = table.Column<long>(type: "INTEGER", nullable: false),
                    InProgress = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSingleSchemaComparison = table.Column<bool>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    XDatabaseName = table.Column<string>(type: "TEXT", nullable: true),
                    XSchemaName = table.Column<string>(type: "TEXT", nullable: true),
                    YDatabaseName = table.Column<string>(type: "TEXT", nullable: true),
                    YSchemaName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DataComparisons", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DataComparisons_DataProjects_DataProjectId",
                        column: x => x.DataProjectId,
                        principalTable: "DataProjects",
                        principalColumn: "DataProjectId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_DataComparisons_DataProjectId",
                table: "DataComparisons",
                column: "DataProjectId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "DataComparisons");
            migrationBuilder.DropTable(name: "DataProjects");
            migrationBuilder.DropTable(name: "DataComparisonModels");
            migrationBuilder.DropTable(name: "DataComparisonDifferenceModels");
        }
    }
}
