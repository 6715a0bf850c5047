/*
 * Builds the INHERITS ( parent, ... ) clause of a table definition from the table's list of parent
 * tables.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders
{
   public class ParentTablesBuilder : ClauseBuilder<ITable>
   {
      public ParentTablesBuilder() : base(NonTerminalType.TABLE_PARENT_TABLES)
      {}

      protected override Node BuildClause(ITable table)
      {
         // A table with no parents gets a null node rather than the empty clause node.
         if (table.ParentTables.Count > 0)
         {
            Node clause = ClauseTypeNode;

            clause.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.INHERITS),
                  NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS));

            for (int i = 0; i < table.ParentTables.Count; i++)
            {
               // A comma goes before every name except the first, so parents a and b give INHERITS
               // ( a , b ), each name passed through NameUtils.GetName.
               if (i > 0)
                  clause.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

               clause.AddChildren(NodeFactory.CreateIdentifierNode(NameUtils.GetName(table.ParentTables[i])));

            }

            return clause.AddChildren(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS));

         }

         return NodeFactory.CreateNullNode();
      }

   }

}
