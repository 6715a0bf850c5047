/*
 * Fills the timezone slot of a column definition. BuildClause always returns a null node, so no
 * column gets timezone text here.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
   public class TimezoneBuilder : ClauseBuilder<IColumn>
   {
      public TimezoneBuilder() : base(NonTerminalType.COLUMN_DATATYPE_TIMEZONE)
      { }

      protected override Node BuildClause(IColumn column)
      {
         return NodeFactory.CreateNullNode();
      }

   }

}
