/*
 * Creates the six tables of the application's SQLite store with their keys, foreign keys and
 * indexes, and Down removes them again. Up creates each parent table before the tables that point
 * to it: ConnectionDetails and Projects first, then Comparisons, then ComparisonModels,
 * Deployments and Snapshots. Column types are SQLite storage classes, with booleans stored as
 * INTEGER and DateTime values as TEXT. Every foreign key cascades on delete, so removing a project
 * also removes its comparisons and the rows in these tables that hang from them.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DraraVia.Models;

#nullable disable

namespace DraraVia.Migrations
{
    /// <summary>
    /// The tables as they stood before DurationToComparison, the first migration of the chain: the chain had
    /// no migration that creates them.
    /// </summary>
    [DbContext(typeof(PgCompareContext))]
    [Migration("20190301000000_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// EF Core runs Up when this migration's id is missing from the database's migration
        /// history, and the id in the Migration attribute sets its place among the migrations.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Holds the connection settings for the compared servers. Host is the only required
            // text column, and Port is stored as text rather than as a number.
            migrationBuilder.CreateTable(
                name: "ConnectionDetails",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Database = table.Column<string>(type: "TEXT", nullable: true),
                    Host = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Password = table.Column<string>(type: "TEXT", nullable: true),
                    Port = table.Column<string>(type: "TEXT", nullable: true),
                    Username = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // With the Sqlite:Autoincrement annotation the key is declared AUTOINCREMENT,
                    // so SQLite never hands out the id of a deleted row again.
                    table.PrimaryKey("PK_ConnectionDetails", x => x.Id);
                });

            // XConnectionId and YConnectionId get no foreign key here, so SQLite does not check
            // them against ConnectionDetails. The boolean options are NOT NULL and stored as 0 or
            // 1.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    ProjectId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ExcludeTablesLike = table.Column<string>(type: "TEXT", nullable: true),
                    IgnoreColumnOrder = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreOwner = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreTablePartitions = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreWhitespaceWhenComparingFunctions = table.Column<bool>(type: "INTEGER", nullable: false),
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
                    // The key column is named ProjectId rather than Id, and the foreign keys below
                    // refer to it by that name.
                    table.PrimaryKey("PK_Projects", x => x.ProjectId);
                });

            // Holds one row per comparison of a project. XSnapshotId and YSnapshotId are nullable
            // and carry no foreign key, and CreatedAt is a DateTime that EF Core's SQLite provider
            // keeps as TEXT.
            migrationBuilder.CreateTable(
                name: "Comparisons",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProjectId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    InProgress = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSingleSchemaComparison = table.Column<bool>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    XDatabaseName = table.Column<string>(type: "TEXT", nullable: true),
                    XSchemaName = table.Column<string>(type: "TEXT", nullable: true),
                    XSnapshotId = table.Column<int>(type: "INTEGER", nullable: true),
                    YDatabaseName = table.Column<string>(type: "TEXT", nullable: true),
                    YSchemaName = table.Column<string>(type: "TEXT", nullable: true),
                    YSnapshotId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Comparisons", x => x.Id);
                    // Deleting a project deletes its comparisons, and through the foreign keys
                    // below, their object rows, deployments and snapshots as well.
                    table.ForeignKey(
                        name: "FK_Comparisons_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "ProjectId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds one row per compared object. SerializedComparison holds the JSON that
            // ComparisonDto reads back, and X and Y are unsigned integers stored as SQLite
            // INTEGER.
            migrationBuilder.CreateTable(
                name: "ComparisonModels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ComparisonResultId = table.Column<int>(type: "INTEGER", nullable: false),
                    DifferenceObjectType = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    SerializedComparison = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    X = table.Column<uint>(type: "INTEGER", nullable: true),
                    XSchema = table.Column<string>(type: "TEXT", nullable: true),
                    Y = table.Column<uint>(type: "INTEGER", nullable: true),
                    YSchema = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // ComparisonResultId is NOT NULL, so every object row belongs to exactly one
                    // comparison.
                    table.PrimaryKey("PK_ComparisonModels", x => x.Id);
                    // The object rows of a comparison are deleted together with it.
                    table.ForeignKey(
                        name: "FK_ComparisonModels_Comparisons_ComparisonResultId",
                        column: x => x.ComparisonResultId,
                        principalTable: "Comparisons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A deployment must refer to a comparison, a connection and a project.
            // ReComparisonAfterDeployId is nullable with no foreign key, and DeploymentResult is
            // stored as an integer.
            migrationBuilder.CreateTable(
                name: "Deployments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ComparisonBeforeDeployId = table.Column<int>(type: "INTEGER", nullable: false),
                    ConnectionDetailsId = table.Column<int>(type: "INTEGER", nullable: false),
                    ProjectId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DatabaseName = table.Column<string>(type: "TEXT", nullable: true),
                    DeploymentResult = table.Column<int>(type: "INTEGER", nullable: false),
                    ErrorMessage = table.Column<string>(type: "TEXT", nullable: true),
                    NumChanges = table.Column<int>(type: "INTEGER", nullable: false),
                    ReComparisonAfterDeployId = table.Column<int>(type: "INTEGER", nullable: true),
                    ScriptText = table.Column<string>(type: "TEXT", nullable: true),
                    TargetName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Deployments", x => x.Id);
                    // Deployments are deleted with the comparison they started from.
                    table.ForeignKey(
                        name: "FK_Deployments_Comparisons_ComparisonBeforeDeployId",
                        column: x => x.ComparisonBeforeDeployId,
                        principalTable: "Comparisons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a connection also deletes the deployments made through it.
                    table.ForeignKey(
                        name: "FK_Deployments_ConnectionDetails_ConnectionDetailsId",
                        column: x => x.ConnectionDetailsId,
                        principalTable: "ConnectionDetails",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // This gives a deployment a second cascade path from its project, besides the
                    // one through its comparison.
                    table.ForeignKey(
                        name: "FK_Deployments_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "ProjectId",
                        onDelete: ReferentialAction.Cascade);
                });

            // A snapshot must refer to both a comparison and a connection, and it is deleted when
            // either of them is deleted.
            migrationBuilder.CreateTable(
                name: "Snapshots",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ComparisonResultId = table.Column<int>(type: "INTEGER", nullable: false),
                    ConnectionDetailsId = table.Column<int>(type: "INTEGER", nullable: false),
                    Active = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DatabaseName = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Catalog = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Snapshots", x => x.Id);
                    // Snapshots go with their comparison.
                    table.ForeignKey(
                        name: "FK_Snapshots_Comparisons_ComparisonResultId",
                        column: x => x.ComparisonResultId,
                        principalTable: "Comparisons",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Snapshots also go with their connection.
                    table.ForeignKey(
                        name: "FK_Snapshots_ConnectionDetails_ConnectionDetailsId",
                        column: x => x.ConnectionDetailsId,
                        principalTable: "ConnectionDetails",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign key columns on its own, so each one is indexed here.
            // This speeds up lookups by parent and the row searches that a cascading delete makes.
            migrationBuilder.CreateIndex(
                name: "IX_ComparisonModels_ComparisonResultId",
                table: "ComparisonModels",
                column: "ComparisonResultId");

            migrationBuilder.CreateIndex(
                name: "IX_Comparisons_ProjectId",
                table: "Comparisons",
                column: "ProjectId");

            // The index names follow EF Core's IX_Table_Column convention.
            migrationBuilder.CreateIndex(
                name: "IX_Deployments_ComparisonBeforeDeployId",
                table: "Deployments",
                column: "ComparisonBeforeDeployId");

            migrationBuilder.CreateIndex(
                name: "IX_Deployments_ConnectionDetailsId",
                table: "Deployments",
                column: "ConnectionDetailsId");

            migrationBuilder.CreateIndex(
                name: "IX_Deployments_ProjectId",
                table: "Deployments",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_Snapshots_ComparisonResultId",
                table: "Snapshots",
                column: "ComparisonResultId");

            migrationBuilder.CreateIndex(
                name: "IX_Snapshots_ConnectionDetailsId",
                table: "Snapshots",
                column: "ConnectionDetailsId");
        }

        /// <summary>
        /// Down drops children before parents, so no table is dropped while a remaining table still
        /// refers to it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "Snapshots");
            migrationBuilder.DropTable(name: "Deployments");
            migrationBuilder.DropTable(name: "ComparisonModels");
            migrationBuilder.DropTable(name: "Comparisons");
            migrationBuilder.DropTable(name: "Projects");
            // ConnectionDetails goes last, after Deployments and Snapshots, which referred to it.
            migrationBuilder.DropTable(name: "ConnectionDetails");
        }
    }
}
