/*
 * Emits the TABLESPACE option as an expression of the keyword and an identifier node holding the
 * tablespace name formatted by NameUtils.GetName.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options;

public class DatabaseTablespaceBuilder : ClauseBuilder<IDatabase>
{
    public DatabaseTablespaceBuilder() : base(NonTerminalType.Database_TABLESPACE)
    {
    }

    protected override Node BuildClause(IDatabase database)
    {
        return NodeFactory.CreateExpression(KeyWords.TABLESPACE, NodeFactory.CreateIdentifierNode((NameUtils.GetName(database.Tablespace))));
    }
}
