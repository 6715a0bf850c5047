/*
 * Builds CREATE [DEFAULT] CONVERSION name FOR 'from' TO 'to' FROM function; from an ordered list
 * of clause builders. The DEFAULT keyword builder is given the conversion's Default flag. The two
 * encodings are written as string constants and the conversion function as an identifier.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table;

public class CreateConversionStatement : Statement<IConversion>
{
    public CreateConversionStatement(params ClauseBuilder<IConversion>[] clauseBuilders) : base(clauseBuilders)
    {
        
    }
    
    public CreateConversionStatement() : this(new ClauseBuilder<IConversion>[]
    {
        new KeywordBuilder<IConversion>(KeyWords.CREATE),
        new KeywordBuilder<IConversion>(KeyWords.DEFAULT, c => c.Default),
        new KeywordBuilder<IConversion>(KeyWords.CONVERSION),
        new NameableIdentifierBuilder<IConversion>(),
        new KeywordBuilder<IConversion>(KeyWords.FOR),
        new StringConstantNodeBuilder<IConversion>(c => c.FromEncoding),
        new KeywordBuilder<IConversion>(KeyWords.TO),
        new StringConstantNodeBuilder<IConversion>(c => c.ToEncoding),
        new KeywordBuilder<IConversion>(KeyWords.FROM),
        new IdentifierBuilder<IConversion>(c => c.FromFunction),
        new StatementTerminatorBuilder<IConversion>(),
    })
    {
    }
}
