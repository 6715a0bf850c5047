/*
 * Builds CREATE MATERIALIZED VIEW name AS query WITH [NO] DATA; from clause builders, followed by
 * owner and comment builders. NO carries a condition on WithData being false, so the data option
 * follows the view's setting. Null options are replaced with defaults before they reach the owner
 * builder.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class CreateMaterializedViewStatement : Statement<IMaterializedView>
{
    public CreateMaterializedViewStatement(ScriptingOptions options = null) : base(new KeywordBuilder<IMaterializedView>(KeyWords.CREATE),
        new KeywordBuilder<IMaterializedView>(KeyWords.MATERIALIZED_VIEW),
        new NameableIdentifierBuilder<IMaterializedView>(),
        new KeywordBuilder<IMaterializedView>(KeyWords.AS),
        new MaterializedViewQueryClauseBuilder(),
        new KeywordBuilder<IMaterializedView>(KeyWords.WITH),
        new KeywordBuilder<IMaterializedView>(KeyWords.NO, m => m.WithData == false),
        new KeywordBuilder<IMaterializedView>(KeyWords.DATA),
        new StatementTerminatorBuilder<IMaterializedView>(),
        new AlterOwner<IMaterializedView>(options ?? new ScriptingOptions(), KeyWords.MATERIALIZED_VIEW, t => t.Owner),
        new CommentOnObjectBuilder<IMaterializedView>(c => KeyWords.MATERIALIZED_VIEW, true))
    {
    }
}
