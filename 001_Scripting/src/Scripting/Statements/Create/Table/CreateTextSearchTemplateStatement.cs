/*
 * Describes CREATE TEXT SEARCH TEMPLATE as a chain of clause builders over an ITextSearchTemplate.
 * TextSearchTemplateFunctionsClause writes the parenthesised body: an optional INIT function
 * reference followed by the LEXIZE function reference, each schema-qualified.
 */
using System;
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Utils;

namespace Scripting.Statements.Create.Table
{
    public class CreateTextSearchTemplateStatement :
      Statement<ITextSearchTemplate>
    {
        public CreateTextSearchTemplateStatement(params ClauseBuilder<ITextSearchTemplate>[] clauseBuilders) : base(clauseBuilders)
        {            
        }

        public CreateTextSearchTemplateStatement() : 
        this(new KeywordBuilder<ITextSearchTemplate>(KeyWords.CREATE),
               new KeywordBuilder<ITextSearchTemplate>(KeyWords.TEXT_SEARCH_TEMPLATE),
                new NameableIdentifierBuilder<ITextSearchTemplate>(),
               new SpecialCharacterBuilder<ITextSearchTemplate>
                            (SpecialCharacterTypes.OPEN_PARENTHESIS),
                new TextSearchTemplateFunctionsClause(),
                new SpecialCharacterBuilder<ITextSearchTemplate>
                            (SpecialCharacterTypes.CLOSE_PARENTHESIS),
                new StatementTerminatorBuilder<ITextSearchTemplate>()
                )
        { }
   
    }
    public class TextSearchTemplateFunctionsClause : ClauseBuilder<ITextSearchTemplate>
    {
        /// <summary>
        /// The clause node is tagged with the same nonterminal type, TEXT_SEARCH_PARSER_FUNCTIONS,
        /// that TextSearchParserFunctionsClause uses.
        /// </summary>
        public TextSearchTemplateFunctionsClause() : base(NonTerminalType.TEXT_SEARCH_PARSER_FUNCTIONS
              )
        {

        }

        protected override Node BuildClause(ITextSearchTemplate template)
        {
            // INIT is written only when InitFunctionName is non-empty; InitFunctionSchema is not
            // checked.
            if (!String.IsNullOrEmpty(template.InitFunctionName))
            {
                // INIT ends with a comma because LEXIZE always follows, giving INIT = s.i , LEXIZE
                // = s.l; without an init function the body is just LEXIZE = s.l.
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateKeywordNode (KeyWords.INIT),
                    NodeFactory.CreateOperatorNode (OperatorTypes.EQUALS),
                    NodeFactory.CreateIdentifierNode(NameUtils.GetName(template.InitFunctionSchema)),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                    NodeFactory.CreateIdentifierNode(NameUtils.GetName(template.InitFunctionName)),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
                
            }
            // LEXIZE is appended to the same clause node and that node is returned, so both
            // branches hand back the clause with all its children.
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.LEXIZE),
                NodeFactory.CreateOperatorNode(OperatorTypes.EQUALS),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(template.LexizeFunctionSchema)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(template.LexizeFunctionName)));
        }
    }
}
