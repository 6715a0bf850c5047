/*
 * Builds the HANDLER clause of an access method: an ACCESS_METHOD_HANDLER node holding the HANDLER
 * keyword, then the access method's handler function as an identifier.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public class AccessMethodHandlerClause : ClauseBuilder<IAccessMethod>
{
    public AccessMethodHandlerClause() : base(NonTerminalType.ACCESS_METHOD_HANDLER)
    {
        
    }

    protected override Node BuildClause(IAccessMethod accessMethod)
    {
        return ClauseTypeNode.AddChildren(new Node[]
        {
            NodeFactory.CreateKeywordNode(KeyWords.HANDLER),
            NodeFactory.CreateIdentifierNode(accessMethod.HandlerFunction),
        });
    }
}
