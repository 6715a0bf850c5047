/*
 * Writes UNLOGGED into a table definition when the table is not logged.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.ScriptableDatabaseObjects.Interfaces;

namespace Scripting.Statements.Create.Table.Builders
{
   public class TablePersistanceBuilder : ClauseBuilder<ITable>
   {
      public TablePersistanceBuilder() : base(NonTerminalType.TABLE_PERSISTANCE)
      { }

      protected override Node BuildClause(ITable table)
      {
         Node clause = ClauseTypeNode;

         // Only a Logged value equal to false adds the keyword. Any other value leaves the clause
         // without children.
         if (table.Logged == false)
            clause.AddChild(NodeFactory.CreateKeywordNode(KeyWords.UNLOGGED));

         return clause;
      }

   }

}
