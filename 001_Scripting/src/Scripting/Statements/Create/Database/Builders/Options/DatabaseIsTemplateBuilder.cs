/*
 * Emits the IS_TEMPLATE option as an expression that pairs the keyword with the database's
 * IsTemplate value, under a DATABASE_IS_TEMPLATE clause node.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options;

public class DatabaseIsTemplateBuilder : ClauseBuilder<IDatabase>
{
    public DatabaseIsTemplateBuilder() : base(NonTerminalType.DATABASE_IS_TEMPLATE)
    {
    }

    protected override Node BuildClause(IDatabase statementModel)
    {
        return NodeFactory.CreateExpression(KeyWords.IS_TEMPLATE, statementModel.IsTemplate);
    }
}
