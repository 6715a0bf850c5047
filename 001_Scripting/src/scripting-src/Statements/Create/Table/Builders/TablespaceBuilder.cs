/*
 * Adds TABLESPACE and the table's tablespace name, passed through NameUtils.GetName, to a table
 * definition.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table.Builders
{
   public class TablespaceBuilder : ClauseBuilder<ITable>
   {
      public TablespaceBuilder(ScriptingOptions scriptingOptions) : base(NonTerminalType.TABLE_TABLESPACE)
      {
         // A null options argument falls back to a default ScriptingOptions, so BuildClause can
         // read IgnoreTablespace without a null check.
         ScriptingOptions = scriptingOptions ?? new ScriptingOptions();
      }

      private ScriptingOptions ScriptingOptions { get; }

      protected override Node BuildClause(ITable table)
      {
         // If tablespaces are ignored, or the tablespace name is null, empty or only whitespace,
         // the clause node comes back with no children.
         if (ScriptingOptions.IgnoreTablespace || string.IsNullOrWhiteSpace(table.Tablespace))
            return ClauseTypeNode;

         //NOTE: Tables that are partitioned do not support a tablespace
         if (table.PartitionedTableOptions?.ColumnNames != null && table.PartitionedTableOptions.ColumnNames.Count > 0)
            return ClauseTypeNode;

         return ClauseTypeNode
            .AddChildren(NodeFactory.CreateKeywordNode(KeyWords.TABLESPACE),
               NodeFactory.CreateIdentifierNode(NameUtils.GetName(table.Tablespace)));

      }

   }

}
