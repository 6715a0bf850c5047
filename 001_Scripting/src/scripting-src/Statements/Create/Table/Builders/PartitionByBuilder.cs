/*
 * Builds the PARTITION BY clause of a table definition. It writes the partition strategy keyword,
 * then the partition key columns in parentheses.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders
{
   public class PartitionByBuilder : ClauseBuilder<ITable>
   {
      public PartitionByBuilder() : base(NonTerminalType.TABLE_PARTITION_BY)
      {}

      protected override Node BuildClause(ITable table)
      {
         // If there are no partition options, or the options have a null or empty column list, the
         // clause node comes back with no children.
         if (table.PartitionedTableOptions == null || table.PartitionedTableOptions.ColumnNames == null
            || table.PartitionedTableOptions.ColumnNames.Count == 0)
            return ClauseTypeNode;

         ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.PARTITION, KeyWords.BY));

         // Hash and List map to their own keywords, and any other PartitionedBy value falls
         // through to RANGE.
         if (table.PartitionedTableOptions.PartitionedBy == PartitionedBy.Hash)
            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.HASH));
         else if (table.PartitionedTableOptions.PartitionedBy == PartitionedBy.List)
            ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.LIST));
         else
            ClauseTypeNode.AddChild(NodeFactory.CreateKeywordNode(KeyWords.RANGE));

         ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));

         // Columns are separated by commas and each name passes through NameUtils.GetName, so List
         // with columns a and b gives PARTITION BY LIST ( a , b ).
         for (int i = 0; i < table.PartitionedTableOptions.ColumnNames.Count; i++)
         {
            if (i > 0)
               ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

            ClauseTypeNode.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetName(table.PartitionedTableOptions.ColumnNames[i])));

         }

         return ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));
      }

   }

}
