/*
 * Builds parse-tree nodes for statements that create or drop a cast between two types, reading
 * values from an ICast object. Each statement is defined by an array of clause builders whose
 * order matches the keyword order of the emitted statement. The create form adds a method clause
 * and a context clause after the parenthesised type pair. The drop form stops after the type pair.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using Snapshotting;

namespace Scripting.Statements.Create.Table;

public class CreateCastMethodStatement : Statement<ICast>
{
    /// <summary>
    /// Lets a caller pass any builder sequence; the parameterless constructor below supplies the
    /// standard one.
    /// </summary>
    public CreateCastMethodStatement(params ClauseBuilder<ICast>[] clauseBuilders) : base(clauseBuilders)
    {
        
    }
    
    /// <summary>
    /// Moving an entry in this array moves its tokens in the statement, so the method and context
    /// clauses must stay after the closing parenthesis.
    /// </summary>
    public CreateCastMethodStatement() : this(new ClauseBuilder<ICast>[]
    {
        new KeywordBuilder<ICast>(KeyWords.CREATE),
        new KeywordBuilder<ICast>(KeyWords.CAST),
        new SpecialCharacterBuilder<ICast>(SpecialCharacterTypes.OPEN_PARENTHESIS),
        new IdentifierBuilder<ICast>(c => c.SourceType),
        new KeywordBuilder<ICast>(KeyWords.AS),
        new IdentifierBuilder<ICast>(c => c.TargetType),
        new SpecialCharacterBuilder<ICast>(SpecialCharacterTypes.CLOSE_PARENTHESIS),
        new CastMethodClause(),
        new CastContextClause(),
        new StatementTerminatorBuilder<ICast>(),
    })
    {
        
    }
}

public class DropCastStatement : Statement<ICast>
{
    /// <summary>
    /// Reuses the create form's prefix but has no method or context clause, so only the source and
    /// target types are read.
    /// </summary>
    public DropCastStatement() : base(new ClauseBuilder<ICast>[]
    {
        new KeywordBuilder<ICast>(KeyWords.DROP),
        new KeywordBuilder<ICast>(KeyWords.CAST),
        new SpecialCharacterBuilder<ICast>(SpecialCharacterTypes.OPEN_PARENTHESIS),
        new IdentifierBuilder<ICast>(c => c.SourceType),
        new KeywordBuilder<ICast>(KeyWords.AS),
        new IdentifierBuilder<ICast>(c => c.TargetType),
        new SpecialCharacterBuilder<ICast>(SpecialCharacterTypes.CLOSE_PARENTHESIS),
        new StatementTerminatorBuilder<ICast>(),
    })
    {
        
    }
}

public class CastContextClause : ClauseBuilder<ICast>
{
    public CastContextClause() : base(NonTerminalType.CAST_CONTEXT)
    {
        
    }
    
    protected override Node BuildClause(ICast cast)
    {
        // An Explicit context leaves the clause node without children, so nothing is emitted for
        // it.
        if (cast.CastContextType == CastContext.Explicit)
        {
            return ClauseTypeNode;
        }
        
        // Assignment gives AS ASSIGNMENT; any other non-Explicit value gives AS IMPLICIT.
        return ClauseTypeNode.AddChildren(new Node[]
        {
            NodeFactory.CreateKeywordNode(KeyWords.AS, cast.CastContextType == CastContext.Assignment ? KeyWords.ASSIGNMENT : KeyWords.IMPLICIT),
        });
    }
}

public class CastMethodClause : ClauseBuilder<ICast>
{
    public CastMethodClause() : base(NonTerminalType.CAST_METHOD)
    {
        
    }
    
    protected override Node BuildClause(ICast cast)
    {
        // InOut always reaches WITH INOUT, even when WithFunction is empty. Function with an empty
        // WithFunction gives WITHOUT FUNCTION here, not WITH FUNCTION.
        if (cast.WithFunction == string.Empty && cast.CastMethodType != CastMethod.InOut)
        {
            // without cast method
            return ClauseTypeNode.AddChildren(new Node[]
            {
                NodeFactory.CreateKeywordNode(KeyWords.WITHOUT, KeyWords.FUNCTION),
            });
        }
        if (cast.CastMethodType == CastMethod.Function)
        {
            // with function
            return ClauseTypeNode.AddChildren(new Node[]
            {
                NodeFactory.CreateKeywordNode(KeyWords.WITH, KeyWords.FUNCTION),
                NodeFactory.CreateIdentifierNode(cast.WithFunction),
            });
        }
        
        // with inout
        return ClauseTypeNode.AddChildren(new Node[]
        {
            NodeFactory.CreateKeywordNode(KeyWords.WITH, KeyWords.INOUT),
        });
    }
}
