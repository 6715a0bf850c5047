/*
 * Assembles CREATE INDEX from clause builders listed in statement order: keywords, name, table,
 * method, columns, include, tablespace and predicate clauses, then the terminator and a comment
 * builder. The options constructor passes defaults to the tablespace clause when options are null.
 * UNIQUE carries a condition on IsUnique.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateIndexStatement : Statement<IIndex>
{
    public CreateIndexStatement(params ClauseBuilder<IIndex>[] clauseBuilders) : base(clauseBuilders)
    {
    }

    public CreateIndexStatement(ScriptingOptions options) : this(
        new KeywordBuilder<IIndex>(KeyWords.CREATE),
        new KeywordBuilder<IIndex>(KeyWords.UNIQUE, i => i.IsUnique),
        new KeywordBuilder<IIndex>(KeyWords.INDEX),
        new IndexNameClause(),
        new IndexOnTableClause(),
        new IndexMethodClause(),
        new IndexColumnsClause(),
        new IndexIncludeClause(),
        new IndexTablespaceClause(options ?? new ScriptingOptions()),
        new IndexPredicateClause(),
        new StatementTerminatorBuilder<IIndex>(),
        new CommentOnObjectBuilder<IIndex>(_ => KeyWords.INDEX))
    {
    }

}
