/*
 * Builds an ALTER TABLE ... CLUSTER ON statement that names the index the table is clustered on,
 * followed by a statement terminator.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders
{
   public class AlterTableClusteredOn : ClauseBuilder<ITable>
   {
      public AlterTableClusteredOn()
         : base(NonTerminalType.TABLE_CLUSTER_ON)
      {}

      protected override Node BuildClause(ITable table)
      {
         // If the index name is null, empty or only whitespace, the clause node comes back with no
         // children.
         if (string.IsNullOrWhiteSpace(table.ClusteredOnIndex))
            return ClauseTypeNode;

         TableNameClause tableNameClause = new TableNameClause();

         StatementTerminatorBuilder<ITable> terminatorBuilder = new StatementTerminatorBuilder<ITable>();

         return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.TABLE),
               tableNameClause.Build(table),
               NodeFactory.CreateKeywordNode(KeyWords.CLUSTER, KeyWords.ON),
               NodeFactory.CreateIdentifierNode(NameUtils.GetName(table.ClusteredOnIndex)),
               terminatorBuilder.Build(table));

      }

   }

}
