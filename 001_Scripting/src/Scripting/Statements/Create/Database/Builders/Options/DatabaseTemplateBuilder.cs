/*
 * Adds one IS_TEMPLATE expression node, built from the database's IsTemplate value, under the
 * DATABASE_TEMPLATE clause node. How that value is written out is left to
 * NodeFactory.CreateExpression.
 */
using Scripting.ParseTree;
using Scripting.ScriptableDatabaseObjects.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options;

public class DatabaseTemplateBuilder : ClauseBuilder<IDatabase>
{
    protected override Node BuildClause(IDatabase database)
    {
        var keyWord = NodeFactory.CreateExpression(KeyWords.IS_TEMPLATE, database.IsTemplate);
        return ClauseTypeNode.AddChild(keyWord);
    }

    public DatabaseTemplateBuilder() : base(NonTerminalType.DATABASE_TEMPLATE)
    {
    }
}
