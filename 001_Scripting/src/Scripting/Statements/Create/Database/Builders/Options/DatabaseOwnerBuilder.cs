/*
 * Emits the OWNER option as an expression of the keyword and an identifier node holding the owner
 * name formatted by NameUtils.GetName.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options;

public class DatabaseOwnerBuilder : ClauseBuilder<IDatabase>
{
    protected override Node BuildClause(IDatabase database)
    {
        return NodeFactory.CreateExpression(KeyWords.OWNER, NodeFactory.CreateIdentifierNode((NameUtils.GetName(database.Owner))));
    }

    public DatabaseOwnerBuilder() : base(NonTerminalType.DATABASE_OWNER)
    {
    }
}
