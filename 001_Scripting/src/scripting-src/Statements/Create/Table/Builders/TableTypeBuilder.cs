/*
 * For a typed table, adds OF and the type name, which is used as given without NameUtils.GetName.
 * If OfType is null, empty or only whitespace, the result is a null node.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders
{
   public class TableTypeBuilder : ClauseBuilder<ITable>
   {
      public TableTypeBuilder() : base(NonTerminalType.TABLE_TYPE)
      {}

      protected override Node BuildClause(ITable table)
      {
         if (!string.IsNullOrWhiteSpace(table.OfType))
            return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.OF),
                  NodeFactory.CreateIdentifierNode(table.OfType));

         return NodeFactory.CreateNullNode();
      }

   }

}
