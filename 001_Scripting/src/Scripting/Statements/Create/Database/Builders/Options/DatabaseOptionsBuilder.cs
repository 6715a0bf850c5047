/*
 * Groups the database option clauses under one DATABASE_OPTIONS node. Its own clause adds nothing,
 * so the output is just the sub-builders' nodes in order.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Database.Builders.Options;

public class DatabaseOptionsBuilder : ClauseBuilder<IDatabase>
{
    public DatabaseOptionsBuilder(params ClauseBuilder<IDatabase>[] subClauseBuilders) : base(
        NonTerminalType.DATABASE_OPTIONS, subClauseBuilders)
    {
    }

    /// <summary>
    /// The default set begins with WITH, and the order of this list is the order in which the
    /// options appear in the output.
    /// </summary>
    public DatabaseOptionsBuilder() : this(new KeywordBuilder<IDatabase>(KeyWords.WITH),
        new DatabaseOwnerBuilder(), new DatabaseEncodingBuilder(), new DatabaseCollationBuilder(),
        new DatabaseCharacterClassificationBuilder(), new DatabaseTablespaceBuilder(),
        new DatabaseAllowConnectionsBuilder(), new DatabaseConnectionLimitBuilder(),
        new DatabaseIsTemplateBuilder())
    {
    }
}
