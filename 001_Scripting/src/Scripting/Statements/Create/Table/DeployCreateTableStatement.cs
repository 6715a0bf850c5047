/*
 * Describes the full deployment script for a table as one ordered list of builders. The builders
 * up to the terminator form the CREATE TABLE statement. The ones after it add separate statements
 * for clustering, owner, grants, table and column comments, and partitions. Builders run in list
 * order, so moving one moves its SQL in the script.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Create.Table
{
    public class DeployCreateTableStatement : Statement<ITable>
    {
        public DeployCreateTableStatement(ScriptingOptions options = null) : base(
            new KeywordBuilder<ITable>(KeyWords.CREATE),
            new KeywordBuilder<ITable>(KeyWords.TABLE),
            new NameableIdentifierBuilder<ITable>(),
            new TableTypeBuilder(),
            new DeployTableDefinitionBuilder(options??new ScriptingOptions()),
            new ParentTablesBuilder(),
            new StorageParameterBuilder(),
            new PartitionByBuilder(),
            new TablespaceBuilder(options ?? new ScriptingOptions()),
            new StatementTerminatorBuilder<ITable>(),
            new AlterTableClusteredOn(),
            new AlterOwner<ITable>(options??new ScriptingOptions(), KeyWords.TABLE, t=>t.Owner),
            new GrantPrivilegesBuilder(options??new ScriptingOptions()),
            new CommentOnObjectBuilder<ITable>( _ => KeyWords.TABLE),
            new ColumnCommentsBuilder(options??new ScriptingOptions()),
            new TablePartitionsBuilder(options??new ScriptingOptions())
        ) {
        }
    }
}
