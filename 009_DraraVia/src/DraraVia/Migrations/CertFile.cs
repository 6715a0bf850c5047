/*
 * Adds a nullable text column CertFile to the ConnectionDetails table and drops it again on
 * rollback. Its identifier sorts after that of AddIgnoreTablespace, so EF Core applies it after
 * that step. Up and Down touch only this one column, so Down loses whatever CertFile values were
 * stored. BuildTargetModel restates the full entity model after Up, matching the previous step's
 * model except that ConnectionDetails now has a CertFile property.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using DraraVia.Models;

namespace DraraVia.Migrations
{
    /// <summary>
    /// The Migration identifier fixes this step's position in the chain and is the key recorded in
    /// the migrations history table, so it must not change once the migration has been applied
    /// anywhere.
    /// </summary>
    [DbContext(typeof(PgCompareContext))]
    [Migration("20190929023821_CertFile")]
    public class CertFile : Migration
    {
        /// <summary>
        /// Moves the schema forward by one column on ConnectionDetails; no other table changes.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing connection rows simply hold NULL for CertFile,
            // and nothing needs to be written to them.
            migrationBuilder.AddColumn<string>(
                name: "CertFile",
                table: "ConnectionDetails",
                nullable: true);
        }

        /// <summary>
        /// Rolls back only CertFile; any certificate values stored by then are discarded, and a
        /// later Up brings the column back empty.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "CertFile",
                table: "ConnectionDetails");
        }

        /// <summary>
        /// Describes the complete model once Up has run, naming entities by string so that it stays
        /// independent of the current model classes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            modelBuilder.Entity("DraraVia.Models.ComparisonModel", b =>
                {
                    // Database-generated key: inserts omit Id and take the value the database
                    // assigns.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ComparisonResultId");

                    b.Property<string>("DifferenceObjectType");

                    b.Property<string>("Name");

                    b.Property<string>("SerializedComparison");

                    b.Property<string>("Status");

                    // Nullable uint properties map to nullable columns, unlike the NOT NULL int
                    // key and foreign key above.
                    b.Property<uint?>("X");

                    b.Property<string>("XSchema");

                    b.Property<uint?>("Y");

                    b.Property<string>("YSchema");

                    b.HasKey("Id");

                    // Indexes the column that the ComparisonResult foreign key below uses; each
                    // HasIndex here has a matching HasForeignKey further down.
                    b.HasIndex("ComparisonResultId");

                    b.ToTable("ComparisonModels");
                });

            modelBuilder.Entity("DraraVia.Models.ComparisonResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("CreatedAt");

                    b.Property<long>("Duration");

                    b.Property<bool>("InProgress");

                    b.Property<bool>("IsSingleSchemaComparison");

                    b.Property<int>("ProjectId");

                    b.Property<string>("SerializedDependencies");

                    b.Property<string>("Status");

                    b.Property<string>("XDatabaseName");

                    b.Property<string>("XSchemaName");

                    // Nullable ints with no relationship configured below, so the database
                    // enforces no foreign key on XSnapshotId or YSnapshotId.
                    b.Property<int?>("XSnapshotId");

                    b.Property<string>("YDatabaseName");

                    b.Property<string>("YSchemaName");

                    b.Property<int?>("YSnapshotId");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("Comparisons");
                });

            modelBuilder.Entity("DraraVia.Models.ConnectionDetails", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    // The property Up adds; it is declared without IsRequired, which matches the
                    // nullable column created there.
                    b.Property<string>("CertFile");

                    b.Property<string>("Database");

                    // Host stays the only required column of ConnectionDetails; CertFile, Password
                    // and the rest may be NULL.
                    b.Property<string>("Host")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.Property<string>("Password");

                    b.Property<string>("Port");

                    b.Property<string>("Username");

                    b.HasKey("Id");

                    b.ToTable("ConnectionDetails");
                });

            modelBuilder.Entity("DraraVia.Models.Deployment", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("ComparisonBeforeDeployId");

                    b.Property<int>("ConnectionDetailsId");

                    b.Property<DateTime>("CreatedAt");

                    b.Property<string>("DatabaseName");

                    b.Property<int>("DeploymentResult");

                    b.Property<string>("ErrorMessage");

                    b.Property<int>("NumChanges");

                    b.Property<int>("ProjectId");

                    // Plain nullable int with no relationship configured, so no foreign-key
                    // constraint backs it.
                    b.Property<int?>("ReComparisonAfterDeployId");

                    b.Property<string>("ScriptText");

                    b.Property<string>("TargetName");

                    b.HasKey("Id");

                    b.HasIndex("ComparisonBeforeDeployId");

                    b.HasIndex("ConnectionDetailsId");

                    b.HasIndex("ProjectId");

                    b.ToTable("Deployments");
                });

            modelBuilder.Entity("DraraVia.Models.Project", b =>
                {
                    // The Projects key is ProjectId, and both Comparisons and Deployments refer to
                    // it through their own ProjectId columns.
                    b.Property<int>("ProjectId")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("CompareAccessMethods");

                    b.Property<bool>("CompareCasts");

                    b.Property<bool>("CompareCollations");

                    b.Property<bool>("CompareCompositeTypes");

                    b.Property<bool>("CompareConversions");

                    b.Property<bool>("CompareDatabases");

                    b.Property<bool>("CompareDomains");

                    b.Property<bool>("CompareEnums");

                    b.Property<bool>("CompareEventTriggers");

                    b.Property<bool>("CompareExtensions");

                    b.Property<bool>("CompareForeignDataWrappers");

                    b.Property<bool>("CompareForeignServers");

                    b.Property<bool>("CompareForeignTables");

                    b.Property<bool>("CompareFunctions");

                    b.Property<bool>("CompareIndexes");

                    b.Property<bool>("CompareMaterializedViews");

                    b.Property<bool>("CompareOperatorFamilies");

                    b.Property<bool>("CompareOperators");

                    b.Property<bool>("ComparePolicies");

                    b.Property<bool>("CompareProcedures");

                    b.Property<bool>("ComparePublications");

                    b.Property<bool>("CompareRoles");

                    b.Property<bool>("CompareSchemas");

                    b.Property<bool>("CompareSequences");

                    b.Property<bool>("CompareStatistics");

                    b.Property<bool>("CompareSubscriptions");

                    b.Property<bool>("CompareTables");

                    b.Property<bool>("CompareTablespaces");

                    b.Property<bool>("CompareTextSearchConfigurations");

                    b.Property<bool>("CompareTextSearchDictionaries");

                    b.Property<bool>("CompareTextSearchParsers");

                    b.Property<bool>("CompareTextSearchTemplates");

                    b.Property<bool>("CompareTriggers");

                    b.Property<bool>("CompareUserMappings");

                    b.Property<bool>("CompareViews");

                    b.Property<DateTime>("CreatedAt");

                    b.Property<string>("ExcludeTablesLike");

                    b.Property<bool>("IgnoreColumnOrder");

                    b.Property<bool>("IgnoreOwner");

                    b.Property<bool>("IgnoreTablePartitions");

                    // Column added by the earlier AddIgnoreTablespace step, still part of the
                    // model here.
                    b.Property<bool>("IgnoreTablespace");

                    b.Property<bool>("IgnoreWhitespaceWhenComparingFunctions");

                    // Name is required, so every project row must carry a non-null name.
                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<DateTime>("SharedAt");

                    b.Property<string>("SharedProjectToken");

                    b.Property<int>("XConnectionId");

                    b.Property<string>("XDatabaseToCompare");

                    b.Property<string>("XSchemaToCompare");

                    b.Property<int>("YConnectionId");

                    b.Property<string>("YDatabaseToCompare");

                    b.Property<string>("YSchemaToCompare");

                    b.HasKey("ProjectId");

                    b.ToTable("Projects");
                });

            // Stands alone: no relationship below links ProjectsSharedWithMe to Projects.
            modelBuilder.Entity("DraraVia.Models.ProjectSharedWithMe", b =>
                {
                    b.Property<int>("ProjectSharedWithMeId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("SharedProjectToken");

                    b.HasKey("ProjectSharedWithMeId");

                    b.ToTable("ProjectsSharedWithMe");
                });

            modelBuilder.Entity("DraraVia.Models.Snapshot", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Active");

                    b.Property<int>("ComparisonResultId");

                    b.Property<int>("ConnectionDetailsId");

                    b.Property<DateTime>("CreatedAt");

                    b.Property<string>("DatabaseName");

                    b.Property<string>("Name");

                    // The property name and the column name differ: the data lives in
                    // Snapshots.Catalog.
                    b.Property<string>("SerializedCatalog")
                        .HasColumnName("Catalog");

                    b.HasKey("Id");

                    b.HasIndex("ComparisonResultId");

                    b.HasIndex("ConnectionDetailsId");

                    b.ToTable("Snapshots");
                });

            // Relationships are set in a second pass over entities declared above, once every
            // entity type the foreign keys point at already exists in the model.
            modelBuilder.Entity("DraraVia.Models.ComparisonModel", b =>
                {
                    // Deleting a ComparisonResult deletes every ComparisonModel that points at it.
                    b.HasOne("DraraVia.Models.ComparisonResult", "ComparisonResult")
                        .WithMany()
                        .HasForeignKey("ComparisonResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("DraraVia.Models.ComparisonResult", b =>
                {
                    // Removing a Project cascades to its comparisons and, through them, to their
                    // models, snapshots and deployments.
                    b.HasOne("DraraVia.Models.Project", "Project")
                        .WithMany()
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("DraraVia.Models.Deployment", b =>
                {
                    // Deployment depends on three required parents; removing any of them deletes
                    // the deployment in cascade.
                    b.HasOne("DraraVia.Models.ComparisonResult", "ComparisonBeforeDeploy")
                        .WithMany()
                        .HasForeignKey("ComparisonBeforeDeployId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("DraraVia.Models.ConnectionDetails", "ConnectionDetails")
                        .WithMany()
                        .HasForeignKey("ConnectionDetailsId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("DraraVia.Models.Project", "Project")
                        .WithMany()
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("DraraVia.Models.Snapshot", b =>
                {
                    // A Snapshot depends on both a comparison result and a connection; deleting
                    // either parent deletes the snapshot.
                    b.HasOne("DraraVia.Models.ComparisonResult", "ComparisonResult")
                        .WithMany()
                        .HasForeignKey("ComparisonResultId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("DraraVia.Models.ConnectionDetails", "ConnectionDetails")
                        .WithMany()
                        .HasForeignKey("ConnectionDetailsId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
