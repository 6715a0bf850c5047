/*
 * Changes the Comparisons table in a SQLite database so that its ProjectId column accepts NULL,
 * and changes it back on rollback. SQLite's ALTER TABLE cannot change a column's nullability, so
 * Up and Down both rebuild the table. Each one turns off foreign key enforcement, creates
 * Comparisons_new, copies every row into it, drops the old table and renames the new one into its
 * place. It then recreates the three indexes and turns enforcement back on. The two directions
 * differ only in the ProjectId column, its foreign key's delete rule and how the copy handles a
 * NULL project id.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DraraVia.Migrations
{
    /// <inheritdoc />
    public partial class MakeComparisonProjectIdNullable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"PRAGMA foreign_keys = OFF;", suppressTransaction: true);

            // Same column list as the old table, but ProjectId is NULL and its foreign key has no
            // ON DELETE clause, so SQLite takes no action on comparisons when their project is
            // deleted. The primary key keeps the name PK_Comparisons.
            migrationBuilder.Sql(@"
CREATE TABLE ""Comparisons_new"" (
    ""Id""                          INTEGER NOT NULL CONSTRAINT ""PK_Comparisons"" PRIMARY KEY AUTOINCREMENT,
    ""XSnapshotId""                 INTEGER NULL,
    ""YSnapshotId""                 INTEGER NULL,
    ""XDatabaseName""               TEXT NULL,
    ""YDatabaseName""               TEXT NULL,
    ""XSchemaName""                 TEXT NULL,
    ""YSchemaName""                 TEXT NULL,
    ""IsSingleSchemaComparison""    INTEGER NOT NULL,
    ""CreatedAt""                   TEXT NOT NULL,
    ""ProjectId""                   INTEGER NULL,
    ""Status""                      TEXT NULL,
    ""ComparisonOptions""           TEXT NULL,
    ""InProgress""                  INTEGER NOT NULL,
    ""Duration""                    INTEGER NOT NULL,
    ""Active""                      INTEGER NOT NULL,
    ""IsStarred""                   INTEGER NOT NULL DEFAULT 0,
    ""SerializedDependencies""      TEXT NULL,
    CONSTRAINT ""FK_Comparisons_Projects_ProjectId"" FOREIGN KEY (""ProjectId"") REFERENCES ""Projects"" (""ProjectId"")
);");

            // Id is copied explicitly so that every comparison keeps its key and rows elsewhere
            // that point at it still match. Both column lists are spelled out, so the copy does
            // not depend on column order.
            migrationBuilder.Sql(@"
INSERT INTO ""Comparisons_new""
    (""Id"", ""XSnapshotId"", ""YSnapshotId"", ""XDatabaseName"", ""YDatabaseName"",
     ""XSchemaName"", ""YSchemaName"", ""IsSingleSchemaComparison"", ""CreatedAt"",
     ""ProjectId"", ""Status"", ""ComparisonOptions"", ""InProgress"", ""Duration"",
     ""Active"", ""IsStarred"", ""SerializedDependencies"")
SELECT ""Id"", ""XSnapshotId"", ""YSnapshotId"", ""XDatabaseName"", ""YDatabaseName"",
       ""XSchemaName"", ""YSchemaName"", ""IsSingleSchemaComparison"", ""CreatedAt"",
       ""ProjectId"", ""Status"", ""ComparisonOptions"", ""InProgress"", ""Duration"",
       ""Active"", ""IsStarred"", ""SerializedDependencies""
FROM ""Comparisons"";");

            // Dropping the table also drops its indexes, which is why they are recreated below.
            migrationBuilder.Sql(@"DROP TABLE ""Comparisons"";");

            // Child tables refer to their parent by name, so their foreign keys resolve to this
            // table again once it carries the old name.
            migrationBuilder.Sql(@"ALTER TABLE ""Comparisons_new"" RENAME TO ""Comparisons"";");

            // IF NOT EXISTS lets each statement succeed if the index is already present. The names
            // are the same as those dropped with the old table.
            migrationBuilder.Sql(@"CREATE INDEX IF NOT EXISTS ""IX_Comparisons_ProjectId"" ON ""Comparisons"" (""ProjectId"");");
            migrationBuilder.Sql(@"CREATE INDEX IF NOT EXISTS ""IX_Comparisons_XSnapshotId"" ON ""Comparisons"" (""XSnapshotId"");");
            migrationBuilder.Sql(@"CREATE INDEX IF NOT EXISTS ""IX_Comparisons_YSnapshotId"" ON ""Comparisons"" (""YSnapshotId"");");

            // Enforcement resumes only after Comparisons exists again under its own name.
            migrationBuilder.Sql(@"PRAGMA foreign_keys = ON;", suppressTransaction: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"PRAGMA foreign_keys = OFF;", suppressTransaction: true);

            // Restores ProjectId as NOT NULL with ON DELETE CASCADE, so deleting a project again
            // deletes its comparisons.
            migrationBuilder.Sql(@"
CREATE TABLE ""Comparisons_new"" (
    ""Id""                          INTEGER NOT NULL CONSTRAINT ""PK_Comparisons"" PRIMARY KEY AUTOINCREMENT,
    ""XSnapshotId""                 INTEGER NULL,
    ""YSnapshotId""                 INTEGER NULL,
    ""XDatabaseName""               TEXT NULL,
    ""YDatabaseName""               TEXT NULL,
    ""XSchemaName""                 TEXT NULL,
    ""YSchemaName""                 TEXT NULL,
    ""IsSingleSchemaComparison""    INTEGER NOT NULL,
    ""CreatedAt""                   TEXT NOT NULL,
    ""ProjectId""                   INTEGER NOT NULL,
    ""Status""                      TEXT NULL,
    ""ComparisonOptions""           TEXT NULL,
    ""InProgress""                  INTEGER NOT NULL,
    ""Duration""                    INTEGER NOT NULL,
    ""Active""                      INTEGER NOT NULL,
    ""IsStarred""                   INTEGER NOT NULL DEFAULT 0,
    ""SerializedDependencies""      TEXT NULL,
    CONSTRAINT ""FK_Comparisons_Projects_ProjectId"" FOREIGN KEY (""ProjectId"") REFERENCES ""Projects"" (""ProjectId"") ON DELETE CASCADE
);");

            // COALESCE makes a NULL ProjectId acceptable to the NOT NULL column. A row with
            // ProjectId 7 copies as 7, and a row with NULL copies as 0. Foreign keys are off, so
            // the copy does not check that the value names a project.
            migrationBuilder.Sql(@"
INSERT INTO ""Comparisons_new""
    (""Id"", ""XSnapshotId"", ""YSnapshotId"", ""XDatabaseName"", ""YDatabaseName"",
     ""XSchemaName"", ""YSchemaName"", ""IsSingleSchemaComparison"", ""CreatedAt"",
     ""ProjectId"", ""Status"", ""ComparisonOptions"", ""InProgress"", ""Duration"",
     ""Active"", ""IsStarred"", ""SerializedDependencies"")
SELECT ""Id"", ""XSnapshotId"", ""YSnapshotId"", ""XDatabaseName"", ""YDatabaseName"",
       ""XSchemaName"", ""YSchemaName"", ""IsSingleSchemaComparison"", ""CreatedAt"",
       COALESCE(""ProjectId"", 0), ""Status"", ""ComparisonOptions"", ""InProgress"", ""Duration"",
       ""Active"", ""IsStarred"", ""SerializedDependencies""
FROM ""Comparisons"";");

            migrationBuilder.Sql(@"DROP TABLE ""Comparisons"";");

            migrationBuilder.Sql(@"ALTER TABLE ""Comparisons_new"" RENAME TO ""Comparisons"";");

            migrationBuilder.Sql(@"CREATE INDEX IF NOT EXISTS ""IX_Comparisons_ProjectId"" ON ""Comparisons"" (""ProjectId"");");
            migrationBuilder.Sql(@"CREATE INDEX IF NOT EXISTS ""IX_Comparisons_XSnapshotId"" ON ""Comparisons"" (""XSnapshotId"");");
            migrationBuilder.Sql(@"CREATE INDEX IF NOT EXISTS ""IX_Comparisons_YSnapshotId"" ON ""Comparisons"" (""YSnapshotId"");");

            migrationBuilder.Sql(@"PRAGMA foreign_keys = ON;", suppressTransaction: true);
        }
    }
}
