/*
 * Builds DROP FUNCTION or DROP PROCEDURE followed by the name and signature. The two keyword
 * builders test Procedure in opposite ways, so for any function exactly one of those keywords is
 * written.
 */
using DatabaseObjects;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {
    public class DropFunctionStatement : Statement<IFunction> {
        public DropFunctionStatement(params ClauseBuilder<IFunction>[] clauseBuilders) : base(clauseBuilders) {
        }

        public DropFunctionStatement() : this(
            new KeywordBuilder<IFunction>(KeyWords.DROP),
            new KeywordBuilder<IFunction>(KeyWords.FUNCTION,f=>!f.Procedure),
            new KeywordBuilder<IFunction>(KeyWords.PROCEDURE, f=>f.Procedure),
            new FunctionNameBuilder(),
            new FunctionSignatureClause(), 
            new StatementTerminatorBuilder<IFunction>()
        ) {
        }
    }
}
