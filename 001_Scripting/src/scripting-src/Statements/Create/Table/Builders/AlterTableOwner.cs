/*
 * Builds an ALTER TABLE ... OWNER TO statement from a table's owner, followed by a statement
 * terminator.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders
{
   public class AlterTableOwner : ClauseBuilder<ITable>
   {

      public AlterTableOwner(ScriptingOptions options) : base(NonTerminalType.TABLE_OWNER)
      {
         Options = options;
      }

      private ScriptingOptions Options { get; }

      protected override Node BuildClause(ITable table)
      {
         // When the options set IgnoreOwner, the TABLE_OWNER clause comes back with no children.
         if (Options.IgnoreOwner)
            return ClauseTypeNode;

         TableNameClause tableNameClause = new TableNameClause();

         return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.TABLE),
               tableNameClause.Build(table),
               NodeFactory.CreateKeywordNode(KeyWords.OWNER, KeyWords.TO),
               NodeFactory.CreateIdentifierNode(table.Owner),
               new StatementTerminatorBuilder<ITable>().Build(table));

      }

   }

}
