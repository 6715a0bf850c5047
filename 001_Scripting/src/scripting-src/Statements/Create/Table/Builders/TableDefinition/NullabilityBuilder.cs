/*
 * Writes NOT NULL for a column that disallows nulls and is not serial. Every other column gets a
 * null node.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
   internal class NullabilityBuilder : ClauseBuilder<IColumn>
   {
      public NullabilityBuilder() : base(NonTerminalType.COLUMN_NULL)
      {}

      protected override Node BuildClause(IColumn column)
      {
         if (!column.AllowsNull && !column.IsSerial)
            return NodeFactory.CreateKeywordNode(KeyWords.NOTNULL);

         return NodeFactory.CreateNullNode();
      }

   }

}
