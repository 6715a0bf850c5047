/*
 * Wraps the node that PolicyOnTableClause builds for a policy inside a POLICY_TABLE clause node.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table
{
   public class PolicyTableBuilder : ClauseBuilder<IPolicy>
   {
      public PolicyTableBuilder() : base(NonTerminalType.POLICY_TABLE)
      {}

      protected override Node BuildClause(IPolicy policy)
      {
         ClauseTypeNode.AddChildren(new PolicyOnTableClause().Build(policy));

         return ClauseTypeNode;
      }

   }

}
