/*
 * Emits the ENCODING option of a database definition as an expression that pairs the keyword with
 * the database's encoding, under a DATABASE_ENCODING clause node.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Utils;

namespace Scripting.Statements.Create.Database.Builders.Options;

public class DatabaseEncodingBuilder : ClauseBuilder<IDatabase>
{
    protected override Node BuildClause(IDatabase database)
    {
        return NodeFactory.CreateExpression(KeyWords.ENCODING, database.Encoding);
    }

    public DatabaseEncodingBuilder() : base(NonTerminalType.DATABASE_ENCODING)
    {
    }
}
