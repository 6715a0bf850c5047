/*
 * Parse-tree form of CREATE DOMAIN, built clause by clause in the same order as
 * CreateDomainSqlWriter's text: type, collation, default, nullability, checks, terminator, then
 * owner, grants and comment. Null options are replaced with defaults for the owner and grant
 * builders.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using Snapshotting;

namespace Scripting.Statements.Create.Table;

public class CreateDomainStatement : Statement<IDomain>
{
    public CreateDomainStatement(ScriptingOptions scriptingOptions) : base(new ClauseBuilder<IDomain>[]
    {
        new KeywordBuilder<IDomain>(KeyWords.CREATE),
        new KeywordBuilder<IDomain>(KeyWords.DOMAIN),
        new NameableIdentifierBuilder<IDomain>(),
        new KeywordBuilder<IDomain>(KeyWords.AS),
        new DomainDataTypeBuilder(),
        new DomainCollationBuilder(),
        new DomainDefaultBuilder(),
        new DomainNullabilityBuilder(),
        new DomainCheckConstraintsBuilder(),
        new StatementTerminatorBuilder<IDomain>(),
        new AlterOwner<IDomain>(scriptingOptions ?? new(), KeyWords.DOMAIN, t => t.Owner),
        new GrantDomainPrivilegesBuilder(scriptingOptions ?? new()),
        new CommentOnObjectBuilder<IDomain>(c => KeyWords.DOMAIN),
    })
    {
    }
}
