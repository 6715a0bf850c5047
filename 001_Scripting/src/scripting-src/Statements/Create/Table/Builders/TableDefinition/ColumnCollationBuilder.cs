/*
 * Adds COLLATE and the column's collation to a column definition.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
   public class ColumnCollationBuilder : ClauseBuilder<IColumn>
   {
      public ColumnCollationBuilder() : base(NonTerminalType.COLUMN_COLLATION)
      {}

      protected override Node BuildClause(IColumn column)
      {
         // A column that is not collatable gets the clause node with no children. The collation is
         // emitted as a raw terminal, not as an identifier.
         if (!column.Collatable)
            return ClauseTypeNode;

         return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.COLLATE),
                  NodeFactory.CreateTerminal(column.Collation));
      }

   }

}
