using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DraraVia.Models;

#nullable disable

namespace DraraVia.Migrations
{
    /// <summary>
    /// What the model gained between AddIgnoreRowsOptions (2020-05) and MakeComparisonProjectIdNullable (2026-05),
    /// which no migration of the chain holds: the pipeline tables, the project options, the comparison flags,
    /// the data projects' table configs.
    /// </summary>
    [DbContext(typeof(PgCompareContext))]
    [Migration("20260518000000_AddPipelinesAndProjectOptions")]
    public partial class AddPipelinesAndProjectOptions : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite needs a default to add a NOT NULL column to a table that already has rows, so
            // every existing project starts with false in this flag and in the flags below.
            migrationBuilder.AddColumn<bool>(
                name: "CompareAggregates",
                table: "Projects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // CompareRanges starts false for existing projects in the same way.
            migrationBuilder.AddColumn<bool>(
                name: "CompareRanges",
                table: "Projects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // CompareSettings also starts false for existing projects.
            migrationBuilder.AddColumn<bool>(
                name: "CompareSettings",
                table: "Projects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Nullable text columns need no default, so existing rows simply read NULL.
            migrationBuilder.AddColumn<string>(
                name: "Description",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ExcludeNamePatterns",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            // IgnoreDefaults, like the Ignore flags after it, is NOT NULL with a false default for
            // rows already present.
            migrationBuilder.AddColumn<bool>(
                name: "IgnoreDefaults",
                table: "Projects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IgnorePrivileges",
                table: "Projects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IgnoreStatistics",
                table: "Projects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "IsSample",
                table: "Projects",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // The deploy script settings come in threes for pre and post: Script, ScriptPath and
            // ScriptSource, all nullable text.
            migrationBuilder.AddColumn<string>(
                name: "PostDeployScript",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PostDeployScriptPath",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PostDeployScriptSource",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PreDeployScript",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PreDeployScriptPath",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PreDeployScriptSource",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            // XFilePath, XSourceType and their Y counterparts are nullable text, so existing
            // projects have none of them set.
            migrationBuilder.AddColumn<string>(
                name: "XFilePath",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "XSourceType",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "YFilePath",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "YSourceType",
                table: "Projects",
                type: "TEXT",
                nullable: true);

            // This column must exist before the rebuild below, whose INSERT ... SELECT reads
            // SerializedTableConfigs from the old table and would fail without it.
            migrationBuilder.AddColumn<string>(
                name: "SerializedTableConfigs",
                table: "DataProjects",
                type: "TEXT",
                nullable: true);

            // X/YConnectionId become optional and the Ignore*Rows settings leave the data projects (the orphan
            // RemoveProjectLevelIgnoreRowSettings drops those too, but no [Migration] attribute ever ran it):
            // SQLite rebuilds the table, in the same raw form as MakeComparisonProjectIdNullable.
            migrationBuilder.Sql(@"PRAGMA foreign_keys = OFF;", suppressTransaction: true);
            migrationBuilder.Sql(@"
            CREATE TABLE ""DataProjects_new"" (
                ""DataProjectId""           INTEGER NOT NULL CONSTRAINT ""PK_DataProjects"" PRIMARY KEY AUTOINCREMENT,
                ""CreatedAt""               TEXT NOT NULL,
                ""Name""                    TEXT NOT NULL,
                ""XConnectionId""           INTEGER NULL,
                ""XDatabaseToCompare""      TEXT NULL,
                ""XSchemaToCompare""        TEXT NULL,
                ""YConnectionId""           INTEGER NULL,
                ""YDatabaseToCompare""      TEXT NULL,
                ""YSchemaToCompare""        TEXT NULL,
                ""SerializedTableConfigs""  TEXT NULL
            );");
            // Copies every row with its DataProjectId, so anything that refers to a data project
            // by id still matches after the rename; columns left out of the list disappear with
            // the old table.
            migrationBuilder.Sql(@"
            INSERT INTO ""DataProjects_new""
                (""DataProjectId"", ""CreatedAt"", ""Name"", ""XConnectionId"", ""XDatabaseToCompare"", ""XSchemaToCompare"",
                 ""YConnectionId"", ""YDatabaseToCompare"", ""YSchemaToCompare"", ""SerializedTableConfigs"")
            SELECT ""DataProjectId"", ""CreatedAt"", ""Name"", ""XConnectionId"", ""XDatabaseToCompare"", ""XSchemaToCompare"",
                   ""YConnectionId"", ""YDatabaseToCompare"", ""YSchemaToCompare"", ""SerializedTableConfigs""
            FROM ""DataProjects"";");
            // The old table is dropped first, because the new table can take the name DataProjects
            // only once that name is free.
            migrationBuilder.Sql(@"DROP TABLE ""DataProjects"";");
            migrationBuilder.Sql(@"ALTER TABLE ""DataProjects_new"" RENAME TO ""DataProjects"";");
            migrationBuilder.Sql(@"PRAGMA foreign_keys = ON;", suppressTransaction: true);

            // Existing data comparisons start unstarred.
            migrationBuilder.AddColumn<bool>(
                name: "IsStarred",
                table: "DataComparisons",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Unlike the other added flags, Active defaults to true, so every comparison that
            // already exists counts as active.
            migrationBuilder.AddColumn<bool>(
                name: "Active",
                table: "Comparisons",
                type: "INTEGER",
                nullable: false,
                defaultValue: true);

            // ComparisonOptions is nullable text and is NULL on comparisons that already exist.
            migrationBuilder.AddColumn<string>(
                name: "ComparisonOptions",
                table: "Comparisons",
                type: "TEXT",
                nullable: true);

            // Existing comparisons start unstarred.
            migrationBuilder.AddColumn<bool>(
                name: "IsStarred",
                table: "Comparisons",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // A pipeline carries its own full set of comparison options: a NOT NULL flag for each
            // kind of object to compare, the Ignore settings, a required name, a description and
            // an exclusion pattern. Since it is a new, empty table, its NOT NULL columns need no
            // defaults.
            migrationBuilder.CreateTable(
                name: "Pipelines",
                columns: table => new
                {
                    PipelineId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompareAccessMethods = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareAggregates = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareCasts = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareCollations = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareCompositeTypes = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareConversions = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareDatabases = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareDomains = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareEnums = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareEventTriggers = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareExtensions = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareForeignDataWrappers = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareForeignServers = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareForeignTables = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareFunctions = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareIndexes = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareMaterializedViews = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareOperatorFamilies = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareOperators = table.Column<bool>(type: "INTEGER", nullable: false),
                    ComparePolicies = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareProcedures = table.Column<bool>(type: "INTEGER", nullable: false),
                    ComparePublications = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareRanges = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareRoles = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareSchemas = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareSequences = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareSettings = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareStatistics = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareSubscriptions = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareTables = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareTablespaces = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareTextSearchConfigurations = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareTextSearchDictionaries = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareTextSearchParsers = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareTextSearchTemplates = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareTriggers = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareUserMappings = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompareViews = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    ExcludeTablesLike = table.Column<string>(type: "TEXT", nullable: true),
                    IgnoreCase = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreCodeComments = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreColumnOrder = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreDefaults = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreOwner = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnorePrivileges = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreStatistics = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreTablePartitions = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreTablespace = table.Column<bool>(type: "INTEGER", nullable: false),
                    IgnoreWhitespaceWhenComparingFunctions = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // PipelineId is an autoincrement key that the runs and stages below refer to.
                    table.PrimaryKey("PK_Pipelines", x => x.PipelineId);
                });

            // Holds one row per run of a pipeline, with a required Status text and a creation
            // time.
            migrationBuilder.CreateTable(
                name: "PipelineRuns",
                columns: table => new
                {
                    PipelineRunId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PipelineId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PipelineRuns", x => x.PipelineRunId);
                    // Deleting a pipeline deletes its runs, and through the steps' foreign key,
                    // the steps of those runs as well.
                    table.ForeignKey(
                        name: "FK_PipelineRuns_Pipelines_PipelineId",
                        column: x => x.PipelineId,
                        principalTable: "Pipelines",
                        principalColumn: "PipelineId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds the stages of a pipeline, each naming a connection, a database and a schema.
            // Order is a SQL keyword, and it works as a column name because EF Core quotes the
            // identifiers it emits.
            migrationBuilder.CreateTable(
                name: "PipelineStages",
                columns: table => new
                {
                    PipelineStageId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ConnectionDetailsId = table.Column<int>(type: "INTEGER", nullable: false),
                    PipelineId = table.Column<int>(type: "INTEGER", nullable: false),
                    DatabaseName = table.Column<string>(type: "TEXT", nullable: false),
                    Label = table.Column<string>(type: "TEXT", nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    SchemaName = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PipelineStages", x => x.PipelineStageId);
                    // Deleting a connection deletes every stage that uses it.
                    table.ForeignKey(
                        name: "FK_PipelineStages_ConnectionDetails_ConnectionDetailsId",
                        column: x => x.ConnectionDetailsId,
                        principalTable: "ConnectionDetails",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a pipeline also deletes its stages.
                    table.ForeignKey(
                        name: "FK_PipelineStages_Pipelines_PipelineId",
                        column: x => x.PipelineId,
                        principalTable: "Pipelines",
                        principalColumn: "PipelineId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Holds one row per step of a run, with a required StepIndex. ComparisonResultId is
            // nullable, so a step can exist without a comparison.
            migrationBuilder.CreateTable(
                name: "PipelineRunSteps",
                columns: table => new
                {
                    PipelineRunStepId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ComparisonResultId = table.Column<int>(type: "INTEGER", nullable: true),
                    PipelineRunId = table.Column<int>(type: "INTEGER", nullable: false),
                    StepIndex = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PipelineRunSteps", x => x.PipelineRunStepId);
                    // No onDelete is given, so this key takes the migration default of no action.
                    // With enforcement on, SQLite then refuses to delete a comparison that a step
                    // still points to.
                    table.ForeignKey(
                        name: "FK_PipelineRunSteps_Comparisons_ComparisonResultId",
                        column: x => x.ComparisonResultId,
                        principalTable: "Comparisons",
                        principalColumn: "Id");
                    // Steps are deleted together with their run.
                    table.ForeignKey(
                        name: "FK_PipelineRunSteps_PipelineRuns_PipelineRunId",
                        column: x => x.PipelineRunId,
                        principalTable: "PipelineRuns",
                        principalColumn: "PipelineRunId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each foreign key column gets an index, since SQLite creates none for them.
            migrationBuilder.CreateIndex(
                name: "IX_PipelineRuns_PipelineId",
                table: "PipelineRuns",
                column: "PipelineId");

            // This index also serves the check SQLite makes on PipelineRunSteps when a comparison
            // is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_PipelineRunSteps_ComparisonResultId",
                table: "PipelineRunSteps",
                column: "ComparisonResultId");

            migrationBuilder.CreateIndex(
                name: "IX_PipelineRunSteps_PipelineRunId",
                table: "PipelineRunSteps",
                column: "PipelineRunId");

            migrationBuilder.CreateIndex(
                name: "IX_PipelineStages_ConnectionDetailsId",
                table: "PipelineStages",
                column: "ConnectionDetailsId");

            migrationBuilder.CreateIndex(
                name: "IX_PipelineStages_PipelineId",
                table: "PipelineStages",
                column: "PipelineId");
        }

        /// <summary>
        /// Drops tables in reverse order of dependency: steps before runs, and runs and stages
        /// before pipelines.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "PipelineRunSteps");
            migrationBuilder.DropTable(name: "PipelineStages");
            migrationBuilder.DropTable(name: "PipelineRuns");
            migrationBuilder.DropTable(name: "Pipelines");
        }
    }
}
