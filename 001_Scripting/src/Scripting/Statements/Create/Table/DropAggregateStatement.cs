/*
 * Builds DROP AGGREGATE name (argtype); by reusing the create statement's argument-type clause, so
 * the signature matches the one created, including (*) when there is no argument type.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public class DropAggregateStatement : Statement<IAggregate>
{
    public DropAggregateStatement() : base(new ClauseBuilder<IAggregate>[]
    {
        new KeywordBuilder<IAggregate>(KeyWords.DROP),
        new KeywordBuilder<IAggregate>(KeyWords.AGGREGATE),
        new NameableIdentifierBuilder<IAggregate>(),
        new AggregateArgumentDataTypeClause(),
        new StatementTerminatorBuilder<IAggregate>(),
    })
    {
        
    }
}
