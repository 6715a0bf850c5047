/*
 * Defines the CREATE OR REPLACE statement for a function or procedure as an ordered list of clause
 * builders passed to the Statement base class. The list order is the order of the emitted text:
 * header, name, arguments, return type, body, language, volatility, flag keywords and tuning
 * clauses, then the terminator. An owner change and a comment builder come after the terminator.
 */
using DatabaseObjects;

using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreateOrReplaceFunctionStatement : Statement<IFunction>
    {
        /// <summary>
        /// Of FUNCTION and PROCEDURE, one is gated on Procedure and the other on its negation, so
        /// exactly one appears. Each flag keyword such as LEAKPROOF or STRICT is gated on its own
        /// property. A null options argument is replaced by a default ScriptingOptions for the
        /// owner builder.
        /// </summary>
        public CreateOrReplaceFunctionStatement(ScriptingOptions scriptingOptions) : base(
            new KeywordBuilder<IFunction>(KeyWords.CREATE),
            new KeywordBuilder<IFunction>(KeyWords.OR),
            new KeywordBuilder<IFunction>(KeyWords.REPLACE),
            new KeywordBuilder<IFunction>(KeyWords.FUNCTION, f => !f.Procedure),
            new KeywordBuilder<IFunction>(KeyWords.PROCEDURE, f => f.Procedure),
            new FunctionNameBuilder(),
            new FunctionArgumentsClause(),
            new ReturnTypeClause(),
            new DefinitionClause(),
            new LanguageClause(),
            new VolatilityClause(),
            new KeywordBuilder<IFunction>(KeyWords.LEAKPROOF, f => f.LeakProof),
            new KeywordBuilder<IFunction>(KeyWords.STRICT, f => f.Strict),
            new KeywordBuilder<IFunction>(KeyWords.SECURITY_DEFINER, f => f.SecurityDefiner),
            new KeywordBuilder<IFunction>(KeyWords.WINDOW, f => f.Window),
            new ParallelClause(),
            new CostClause(),
            new RowsClause(),
            new ConfigurationParametersClause(),
            new StatementTerminatorBuilder<IFunction>(),
            new AlterFunctionOwner(scriptingOptions ?? new ScriptingOptions()),
            new CommentOnFunctionBuilder()
        )
        {
        }
    }
}
