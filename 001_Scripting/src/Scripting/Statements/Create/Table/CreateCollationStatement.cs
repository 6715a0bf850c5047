/*
 * Builds CREATE COLLATION name ( LOCALE ..., PROVIDER icu ); as a parse tree from an ordered list
 * of clause builders. The locale clause always writes LcCollate. The provider clause writes a
 * leading comma and PROVIDER icu, or nothing when the provider is DATABASE.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using Snapshotting;

namespace Scripting.Statements.Create.Table;

public class CreateCollationStatement : Statement<ICollation>
{
    public CreateCollationStatement(params ClauseBuilder<ICollation>[] clauseBuilders) : base(clauseBuilders)
    {
        
    }
    
    public CreateCollationStatement() : this(new ClauseBuilder<ICollation>[]
    {
        new KeywordBuilder<ICollation>(KeyWords.CREATE),
        new KeywordBuilder<ICollation>(KeyWords.COLLATION),
        new NameableIdentifierBuilder<ICollation>(),
        new SpecialCharacterBuilder<ICollation>(SpecialCharacterTypes.OPEN_PARENTHESIS),
        new CollationLocaleClause(),
        new CollationProviderClause(),
        new SpecialCharacterBuilder<ICollation>(SpecialCharacterTypes.CLOSE_PARENTHESIS),
        new StatementTerminatorBuilder<ICollation>(),
    })
    {
        
    }
}

public class CollationProviderClause : ClauseBuilder<ICollation>
{
    public CollationProviderClause() : base(NonTerminalType.COLLATION_PROVIDER)
    {
        
    }
    
    protected override Node BuildClause(ICollation collation) 
    {
        if (collation.CollationProviderValue == CollationProvider.DATABASE 
            || collation.CollationProviderValue == CollationProvider.DATABASE)
        {
            // With the DATABASE provider the node stays empty, so the parentheses hold only the
            // locale.
            return ClauseTypeNode;
        }
        
        // The comma comes first because this clause follows the locale inside the parentheses.
        return ClauseTypeNode.AddChildren(new Node[]
        {
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
            NodeFactory.CreateExpression(KeyWords.PROVIDER, NodeFactory.CreateIdentifierNode("icu")),
        });
    }
}

public class CollationLocaleClause : ClauseBuilder<ICollation>
{
    public CollationLocaleClause() : base(NonTerminalType.COLLATION_LOCALE)
    {
        
    }
    
    protected override Node BuildClause(ICollation collation)
    {
        return ClauseTypeNode.AddChildren(new Node[]
        {
            NodeFactory.CreateExpression(KeyWords.LOCALE, collation.LcCollate),
        });
    }
}
