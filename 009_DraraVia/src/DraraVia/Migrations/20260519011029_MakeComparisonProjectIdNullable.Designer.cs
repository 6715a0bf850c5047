using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using DraraVia.Models;

#nullable disable

namespace DraraVia.Migrations
{
    [DbContext(typeof(PgCompareContext))]
    [Migration("20260519011029_MakeComparisonProjectIdNullable")]
    public partial class MakeComparisonProjectIdNullable : Migration
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "8.0.3");

            modelBuilder.Entity("DraraVia.Models.ComparisonModel", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("ComparisonResultId")
                    .HasColumnType("INTEGER");

                b.Property<string>("DifferenceObjectType")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<string>("SerializedComparison")
                    .HasColumnType("TEXT");

                b.Property<string>("Status")
                    .HasColumnType("TEXT");

                b.Property<uint?>("X")
                    .HasColumnType("INTEGER");

                b.Property<string>("XSchema")
                    .HasColumnType("TEXT");

                b.Property<uint?>("Y")
                    .HasColumnType("INTEGER");

                b.Property<string>("YSchema")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("ComparisonResultId");

                b.ToTable("ComparisonModels");
            });

            modelBuilder.Entity("DraraVia.Models.ComparisonResult", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<bool>("Active")
                    .HasColumnType("INTEGER");

                b.Property<string>("ComparisonOptions")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT");

                b.Property<long>("Duration")
                    .HasColumnType("INTEGER");

                b.Property<bool>("InProgress")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsSingleSchemaComparison")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsStarred")
                    .HasColumnType("INTEGER");

                b.Property<int?>("ProjectId")
                    .HasColumnType("INTEGER");

                b.Property<string>("SerializedDependencies")
                    .HasColumnType("TEXT");

                b.Property<string>("Status")
                    .HasColumnType("TEXT");

                b.Property<string>("XDatabaseName")
                    .HasColumnType("TEXT");

                b.Property<string>("XSchemaName")
                    .HasColumnType("TEXT");

                b.Property<int?>("XSnapshotId")
                    .HasColumnType("INTEGER");

                b.Property<string>("YDatabaseName")
                    .HasColumnType("TEXT");

                b.Property<string>("YSchemaName")
                    .HasColumnType("TEXT");

                b.Property<int?>("YSnapshotId")
                    .HasColumnType("INTEGER");

                b.HasKey("Id");

                b.HasIndex("ProjectId");

                b.ToTable("Comparisons");
            });

            modelBuilder.Entity("DraraVia.Models.ConnectionDetails", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("CertFile")
                    .HasColumnType("TEXT");

                b.Property<string>("Database")
                    .HasColumnType("TEXT");

                b.Property<string>("Host")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<string>("Password")
                    .HasColumnType("TEXT");

                b.Property<string>("Port")
                    .HasColumnType("TEXT");

                b.Property<string>("Username")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.ToTable("ConnectionDetails");
            });

            modelBuilder.Entity("DraraVia.Models.DataComparisonDifferenceModel", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("DataComparisonModelId")
                    .HasColumnType("INTEGER");

                b.Property<string>("SerializedComparison")
                    .HasColumnType("TEXT");

                b.Property<string>("Status")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.ToTable("DataComparisonDifferenceModels");
            });

            modelBuilder.Entity("DraraVia.Models.DataComparisonModel", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("DataComparisonResultId")
                    .HasColumnType("INTEGER");

                b.Property<string>("DifferenceObjectType")
                    .HasColumnType("TEXT");

                b.Property<long>("Duration")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<string>("SerliazedDataComparison")
                    .HasColumnType("TEXT");

                b.Property<string>("Status")
                    .HasColumnType("TEXT");

                b.Property<uint?>("X")
                    .HasColumnType("INTEGER");

                b.Property<string>("XSchema")
                    .HasColumnType("TEXT");

                b.Property<uint?>("Y")
                    .HasColumnType("INTEGER");

                b.Property<string>("YSchema")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.ToTable("DataComparisonModels");
            });

            modelBuilder.Entity("DraraVia.Models.DataComparisonResult", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT");

                b.Property<int>("DataProjectId")
                    .HasColumnType("INTEGER");

                b.Property<long>("Duration")
                    .HasColumnType("INTEGER");

                b.Property<bool>("InProgress")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsSingleSchemaComparison")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsStarred")
                    .HasColumnType("INTEGER");

                b.Property<string>("Status")
                    .HasColumnType("TEXT");

                b.Property<string>("XDatabaseName")
                    .HasColumnType("TEXT");

                b.Property<string>("XSchemaName")
                    .HasColumnType("TEXT");

                b.Property<string>("YDatabaseName")
                    .HasColumnType("TEXT");

                b.Property<string>("YSchemaName")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("DataProjectId");

                b.ToTable("DataComparisons");
            });

            modelBuilder.Entity("DraraVia.Models.DataProject", b =>
            {
                b.Property<int>("DataProjectId")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<string>("SerializedTableConfigs")
                    .HasColumnType("TEXT");

                b.Property<int?>("XConnectionId")
                    .HasColumnType("INTEGER");

                b.Property<string>("XDatabaseToCompare")
                    .HasColumnType("TEXT");

                b.Property<string>("XSchemaToCompare")
                    .HasColumnType("TEXT");

                b.Property<int?>("YConnectionId")
                    .HasColumnType("INTEGER");

                b.Property<string>("YDatabaseToCompare")
                    .HasColumnType("TEXT");

                b.Property<string>("YSchemaToCompare")
                    .HasColumnType("TEXT");

                b.HasKey("DataProjectId");

                b.ToTable("DataProjects");
            });

            modelBuilder.Entity("DraraVia.Models.Deployment", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("ComparisonBeforeDeployId")
                    .HasColumnType("INTEGER");

                b.Property<int>("ConnectionDetailsId")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT");

                b.Property<string>("DatabaseName")
                    .HasColumnType("TEXT");

                b.Property<int>("DeploymentResult")
                    .HasColumnType("INTEGER");

                b.Property<string>("ErrorMessage")
                    .HasColumnType("TEXT");

                b.Property<int>("NumChanges")
                    .HasColumnType("INTEGER");

                b.Property<int>("ProjectId")
                    .HasColumnType("INTEGER");

                b.Property<int?>("ReComparisonAfterDeployId")
                    .HasColumnType("INTEGER");

                b.Property<string>("ScriptText")
                    .HasColumnType("TEXT");

                b.Property<string>("TargetName")
                    .HasColumnType("TEXT");

                b.HasKey("Id");

                b.HasIndex("ComparisonBeforeDeployId");

                b.HasIndex("ConnectionDetailsId");

                b.HasIndex("ProjectId");

                b.ToTable("Deployments");
            });

            modelBuilder.Entity("DraraVia.Models.Pipeline", b =>
            {
                b.Property<int>("PipelineId")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareAccessMethods")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareAggregates")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareCasts")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareCollations")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareCompositeTypes")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareConversions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareDatabases")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareDomains")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareEnums")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareEventTriggers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareExtensions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareForeignDataWrappers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareForeignServers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareForeignTables")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareFunctions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareIndexes")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareMaterializedViews")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareOperatorFamilies")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareOperators")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ComparePolicies")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareProcedures")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ComparePublications")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareRanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareRoles")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareSchemas")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareSequences")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareSettings")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareStatistics")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareSubscriptions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTables")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTablespaces")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTextSearchConfigurations")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTextSearchDictionaries")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTextSearchParsers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTextSearchTemplates")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTriggers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareUserMappings")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareViews")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<string>("ExcludeTablesLike")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<bool>("IgnoreCase")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreCodeComments")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreColumnOrder")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreDefaults")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreOwner")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnorePrivileges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreStatistics")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreTablePartitions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreTablespace")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreWhitespaceWhenComparingFunctions")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("PipelineId");

                b.ToTable("Pipelines");
            });

            modelBuilder.Entity("DraraVia.Models.PipelineRun", b =>
            {
                b.Property<int>("PipelineRunId")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT");

                b.Property<int>("PipelineId")
                    .HasColumnType("INTEGER");

                b.Property<string>("Status")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("PipelineRunId");

                b.HasIndex("PipelineId");

                b.ToTable("PipelineRuns");
            });

            modelBuilder.Entity("DraraVia.Models.PipelineRunStep", b =>
            {
                b.Property<int>("PipelineRunStepId")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int?>("ComparisonResultId")
                    .HasColumnType("INTEGER");

                b.Property<int>("PipelineRunId")
                    .HasColumnType("INTEGER");

                b.Property<int>("StepIndex")
                    .HasColumnType("INTEGER");

                b.HasKey("PipelineRunStepId");

                b.HasIndex("ComparisonResultId");

                b.HasIndex("PipelineRunId");

                b.ToTable("PipelineRunSteps");
            });

            modelBuilder.Entity("DraraVia.Models.PipelineStage", b =>
            {
                b.Property<int>("PipelineStageId")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("ConnectionDetailsId")
                    .HasColumnType("INTEGER");

                b.Property<string>("DatabaseName")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<string>("Label")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<int>("Order")
                    .HasColumnType("INTEGER");

                b.Property<int>("PipelineId")
                    .HasColumnType("INTEGER");

                b.Property<string>("SchemaName")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.HasKey("PipelineStageId");

                b.HasIndex("ConnectionDetailsId");

                b.HasIndex("PipelineId");

                b.ToTable("PipelineStages");
            });

            modelBuilder.Entity("DraraVia.Models.Project", b =>
            {
                b.Property<int>("ProjectId")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareAccessMethods")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareAggregates")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareCasts")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareCollations")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareCompositeTypes")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareConversions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareDatabases")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareDomains")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareEnums")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareEventTriggers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareExtensions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareForeignDataWrappers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareForeignServers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareForeignTables")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareFunctions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareIndexes")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareMaterializedViews")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareOperatorFamilies")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareOperators")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ComparePolicies")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareProcedures")
                    .HasColumnType("INTEGER");

                b.Property<bool>("ComparePublications")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareRanges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareRoles")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareSchemas")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareSequences")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareSettings")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareStatistics")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareSubscriptions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTables")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTablespaces")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTextSearchConfigurations")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTextSearchDictionaries")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTextSearchParsers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTextSearchTemplates")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareTriggers")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareUserMappings")
                    .HasColumnType("INTEGER");

                b.Property<bool>("CompareViews")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT");

                b.Property<string>("Description")
                    .HasColumnType("TEXT");

                b.Property<string>("ExcludeNamePatterns")
                    .HasColumnType("TEXT");

                b.Property<string>("ExcludeTablesLike")
                    .HasColumnType("TEXT");

                b.Property<bool>("IgnoreCase")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreCodeComments")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreColumnOrder")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreDefaults")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreOwner")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnorePrivileges")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreStatistics")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreTablePartitions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreTablespace")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IgnoreWhitespaceWhenComparingFunctions")
                    .HasColumnType("INTEGER");

                b.Property<bool>("IsSample")
                    .HasColumnType("INTEGER");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("TEXT");

                b.Property<string>("PostDeployScript")
                    .HasColumnType("TEXT");

                b.Property<string>("PostDeployScriptPath")
                    .HasColumnType("TEXT");

                b.Property<string>("PostDeployScriptSource")
                    .HasColumnType("TEXT");

                b.Property<string>("PreDeployScript")
                    .HasColumnType("TEXT");

                b.Property<string>("PreDeployScriptPath")
                    .HasColumnType("TEXT");

                b.Property<string>("PreDeployScriptSource")
                    .HasColumnType("TEXT");

                b.Property<DateTime>("SharedAt")
                    .HasColumnType("TEXT");

                b.Property<string>("SharedProjectToken")
                    .HasColumnType("TEXT");

                b.Property<int>("XConnectionId")
                    .HasColumnType("INTEGER");

                b.Property<string>("XDatabaseToCompare")
                    .HasColumnType("TEXT");

                b.Property<string>("XFilePath")
                    .HasColumnType("TEXT");

                b.Property<string>("XSchemaToCompare")
                    .HasColumnType("TEXT");

                b.Property<string>("XSourceType")
                    .HasColumnType("TEXT");

                b.Property<int>("YConnectionId")
                    .HasColumnType("INTEGER");

                b.Property<string>("YDatabaseToCompare")
                    .HasColumnType("TEXT");

                b.Property<string>("YFilePath")
                    .HasColumnType("TEXT");

                b.Property<string>("YSchemaToCompare")
                    .HasColumnType("TEXT");

                b.Property<string>("YSourceType")
                    .HasColumnType("TEXT");

                b.HasKey("ProjectId");

                b.ToTable("Projects");
            });

            modelBuilder.Entity("DraraVia.Models.ProjectSharedWithMe", b =>
            {
                b.Property<int>("ProjectSharedWithMeId")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("SharedProjectToken")
                    .HasColumnType("TEXT");

                b.HasKey("ProjectSharedWithMeId");

                b.ToTable("ProjectsSharedWithMe");
            });

            modelBuilder.Entity("DraraVia.Models.Snapshot", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<bool>("Active")
                    .HasColumnType("INTEGER");

                b.Property<int>("ComparisonResultId")
                    .HasColumnType("INTEGER");

                b.Property<int>("ConnectionDetailsId")
                    .HasColumnType("INTEGER");

                b.Property<DateTime>("CreatedAt")
                    .HasColumnType("TEXT");

                b.Property<string>("DatabaseName")
                    .HasColumnType("TEXT");

                b.Property<string>("Name")
                    .HasColumnType("TEXT");

                b.Property<string>("SerializedCatalog")
                    .HasColumnType("TEXT")
                    .HasColumnName("Catalog");

                b.HasKey("Id");

                b.HasIndex("ComparisonResultId");

                b.HasIndex("ConnectionDetailsId");

                b.ToTable("Snapshots");
            });

            modelBuilder.Entity("DraraVia.Models.ComparisonModel", b =>
            {
                b.HasOne("DraraVia.Models.ComparisonResult", "ComparisonResult")
                    .WithMany()
                    .HasForeignKey("ComparisonResultId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ComparisonResult");
            });

            modelBuilder.Entity("DraraVia.Models.ComparisonResult", b =>
            {
                b.HasOne("DraraVia.Models.Project", "Project")
                    .WithMany()
                    .HasForeignKey("ProjectId");

                b.Navigation("Project");
            });

            modelBuilder.Entity("DraraVia.Models.DataComparisonResult", b =>
            {
                b.HasOne("DraraVia.Models.DataProject", "DataProject")
                    .WithMany()
                    .HasForeignKey("DataProjectId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("DataProject");
            });

            modelBuilder.Entity("DraraVia.Models.Deployment", b =>
            {
                b.HasOne("DraraVia.Models.ComparisonResult", "ComparisonBeforeDeploy")
                    .WithMany()
                    .HasForeignKey("ComparisonBeforeDeployId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("DraraVia.Models.ConnectionDetails", "ConnectionDetails")
                    .WithMany()
                    .HasForeignKey("ConnectionDetailsId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("DraraVia.Models.Project", "Project")
                    .WithMany()
                    .HasForeignKey("ProjectId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ComparisonBeforeDeploy");

                b.Navigation("ConnectionDetails");

                b.Navigation("Project");
            });

            modelBuilder.Entity("DraraVia.Models.PipelineRun", b =>
            {
                b.HasOne("DraraVia.Models.Pipeline", "Pipeline")
                    .WithMany("Runs")
                    .HasForeignKey("PipelineId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("Pipeline");
            });

            modelBuilder.Entity("DraraVia.Models.PipelineRunStep", b =>
            {
                b.HasOne("DraraVia.Models.ComparisonResult", "ComparisonResult")
                    .WithMany()
                    .HasForeignKey("ComparisonResultId");

                b.HasOne("DraraVia.Models.PipelineRun", "PipelineRun")
                    .WithMany("Steps")
                    .HasForeignKey("PipelineRunId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ComparisonResult");

                b.Navigation("PipelineRun");
            });

            modelBuilder.Entity("DraraVia.Models.PipelineStage", b =>
            {
                b.HasOne("DraraVia.Models.ConnectionDetails", "ConnectionDetails")
                    .WithMany()
                    .HasForeignKey("ConnectionDetailsId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("DraraVia.Models.Pipeline", "Pipeline")
                    .WithMany("Stages")
                    .HasForeignKey("PipelineId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ConnectionDetails");

                b.Navigation("Pipeline");
            });

            modelBuilder.Entity("DraraVia.Models.Snapshot", b =>
            {
                b.HasOne("DraraVia.Models.ComparisonResult", "ComparisonResult")
                    .WithMany()
                    .HasForeignKey("ComparisonResultId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.HasOne("DraraVia.Models.ConnectionDetails", "ConnectionDetails")
                    .WithMany()
                    .HasForeignKey("ConnectionDetailsId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                b.Navigation("ComparisonResult");

                b.Navigation("ConnectionDetails");
            });

            modelBuilder.Entity("DraraVia.Models.Pipeline", b =>
            {
                b.Navigation("Runs");

                b.Navigation("Stages");
            });

            modelBuilder.Entity("DraraVia.Models.PipelineRun", b =>
            {
                b.Navigation("Steps");
            });
        }
    }
}
