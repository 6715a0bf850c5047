/*
 * Builds the body of an exclusion constraint from an index. It places the index's stored
 * ExclusionDefinition text, as a raw terminal, under an INDEX_COLUMNS clause node.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects.Postgres;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table
{

   public class ExclusionConstraintBodyClause : ClauseBuilder<IIndex>
   {
      public ExclusionConstraintBodyClause()
         : base(NonTerminalType.INDEX_COLUMNS)
      {}

      protected override Node BuildClause(IIndex index)
      {
         return ClauseTypeNode.AddChild(NodeFactory.CreateTerminal(index.ExclusionDefinition));
      }

   }

}
