/*
 * Scripts a table rename difference as ALTER TABLE old RENAME TO new, followed by a statement
 * terminator.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using Scripting.Differences.Interfaces;

namespace Scripting.Statements.Create.Table
{
   public class RenameTableStatement : Statement<RenamedTableDifference>
   {
      public RenameTableStatement()
         : base(new RenameTableBuilder(), new StatementTerminatorBuilder<RenamedTableDifference>())
      {}

   }

   public class RenameTableBuilder : ClauseBuilder<RenamedTableDifference>
   {
      public RenameTableBuilder() : base(NonTerminalType.TABLE_RENAME)
      { }

      protected override Node BuildClause(RenamedTableDifference renamedTable)
      {
         ClauseTypeNode
               .AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.TABLE),
                            NodeFactory.CreateIdentifierNode(NameUtils.GetName(new DatabaseObjectName() { Name = renamedTable.OldName, SchemaName = renamedTable.OldSchema })),
                            NodeFactory.CreateKeywordNode(KeyWords.RENAME, KeyWords.TO),
                            NodeFactory.CreateIdentifierNode(NameUtils.GetName(renamedTable.NewName)));

         return ClauseTypeNode;
      }

   }

}
