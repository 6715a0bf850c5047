/*
 * Base for the parse-tree builders. Build creates a fresh clause node of the builder's type and
 * lets BuildClause either fill it or return a separate node. It then appends the nodes of the
 * sub-clause builders in the order they were given. Subclasses reach the current clause node
 * through ClauseTypeNode.
 */
using System.Collections.Generic;
using System.Linq;
using Scripting.ParseTree;

namespace Scripting.Statements.Clauses;

public abstract class ClauseBuilder<T>
{
    protected NodeFactory NodeFactory { get; }

    protected ClauseBuilder(NonTerminalType clauseType, params ClauseBuilder<T>[] subClauseBuilders)
    {
        NodeFactory = new NodeFactory();
        SubClauseBuilders = subClauseBuilders;
        ClauseType = clauseType;
    }

    protected IEnumerable<ClauseBuilder<T>> SubClauseBuilders { get; }
    public Node? ClauseTypeNode { get; private set; }
    public NonTerminalType ClauseType { get; }

    public virtual Node Build(T statementModel)
    {
        // ClauseTypeNode must be set before BuildClause runs, because overrides read it; it is
        // replaced on every call.
        ClauseTypeNode = NodeFactory.CreateClause(ClauseType);
        var clauseNode = BuildClause(statementModel);
        // Sub-clause nodes go onto whatever BuildClause returned, which may be a node other than
        // the clause node.
        foreach (var node in BuildSubClauses(statementModel)) clauseNode.AddChild(node);
        // If BuildClause returned the clause node itself, that node is returned as is; otherwise
        // the returned node is added as its child.
        return clauseNode == ClauseTypeNode ? clauseNode : ClauseTypeNode.AddChild(clauseNode);
    }

    protected virtual Node BuildClause(T statement) => ClauseTypeNode!;

    protected virtual IEnumerable<Node> BuildSubClauses(T statement) =>
        SubClauseBuilders.Select(b => b.Build(statement)).ToList();
}
