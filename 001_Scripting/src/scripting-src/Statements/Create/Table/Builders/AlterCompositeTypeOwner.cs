/*
 * Emits an ALTER TYPE ... OWNER TO statement that gives a composite type its owner, under a
 * TYPE_OWNER clause node. The type's name comes from NameableIdentifierBuilder, and the statement
 * ends with its own terminator.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders
{
   public class AlterCompositeTypeOwner : ClauseBuilder<ICompositeType>
   {
      private ScriptingOptions ScriptingOptions { get; }

      public AlterCompositeTypeOwner(ScriptingOptions scriptingOptions) : base(NonTerminalType.TYPE_OWNER)
      {
         this.ScriptingOptions = scriptingOptions;
      }

      protected override Node BuildClause(ICompositeType compositeType)
      {
         // When the options set IgnoreOwner, the bare clause node comes back with no children, so
         // no owner change is written.
         if (ScriptingOptions.IgnoreOwner)
            return ClauseTypeNode;

         NameableIdentifierBuilder<ICompositeType> nameableIdentifierBuilder = new NameableIdentifierBuilder<ICompositeType>();

         return ClauseTypeNode.AddChildren(NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.TYPE),
               nameableIdentifierBuilder.Build(compositeType),
               NodeFactory.CreateKeywordNode(KeyWords.OWNER, KeyWords.TO),
               NodeFactory.CreateIdentifierNode(compositeType.Owner),
               new StatementTerminatorBuilder<ICompositeType>().Build(compositeType));

      }

   }

}
