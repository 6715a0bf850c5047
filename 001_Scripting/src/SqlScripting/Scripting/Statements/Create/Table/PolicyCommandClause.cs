/*
 * Builds the optional FOR command part of a policy. A BuildClause method decides whether the part
 * is written, and a helper maps the command type to its keyword node.
 */
using DatabaseObjects;

using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table;

namespace Scripting.Statements.Create.Table
{
    public class PolicyCommandClause : ClauseBuilder<IPolicy>
    {
        public PolicyCommandClause() : base(NonTerminalType.POLICY_COMMAND)
        {
        }

        protected override Node BuildClause(IPolicy policy)
        {
            // ForCommand of ALL returns the clause node empty, so FOR ALL is never written. Any
            // other command adds FOR followed by the command keyword.
            if (policy.ForCommand == CommandType.ALL)
            {
                return ClauseTypeNode;
            }

            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.FOR),
                GetCommandNode(policy.ForCommand)
            );
        }

        private Node GetCommandNode(CommandType commandType)
        {
            switch (commandType)
            {
                case CommandType.DELETE:
                    return NodeFactory.CreateKeywordNode(KeyWords.DELETE);
                case CommandType.INSERT:
                    return NodeFactory.CreateKeywordNode(KeyWords.INSERT);
                case CommandType.SELECT:
                    return NodeFactory.CreateKeywordNode(KeyWords.SELECT);
                case CommandType.UPDATE:
                    return NodeFactory.CreateKeywordNode(KeyWords.UPDATE);
                // ALL and any unlisted enum value both map to the ALL keyword. BuildClause filters
                // out ALL beforehand, so from there only an unlisted value can reach this branch.
                case CommandType.ALL:
                default:
                    return NodeFactory.CreateKeywordNode(KeyWords.ALL);
            }
        }
    }
}
