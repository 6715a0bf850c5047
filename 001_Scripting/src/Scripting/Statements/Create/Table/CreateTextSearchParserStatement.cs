/*
 * Describes CREATE TEXT SEARCH PARSER as a chain of clause builders over an ITextSearchParser.
 * TextSearchParserFunctionsClause fills the parenthesised body with schema-qualified function
 * references. START, GETTOKEN, END and LEXTYPES are always written, and HEADLINE is added when one
 * is set. Commas are placed so the list stays well formed whether or not HEADLINE appears.
 */
using System;
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Utils;

namespace Scripting.Statements.Create.Table
{
    public class CreateTextSearchParserStatement :
      Statement<ITextSearchParser>
    {
        public CreateTextSearchParserStatement(params ClauseBuilder<ITextSearchParser>[] clauseBuilders) : base(clauseBuilders)
        {            
        }

        public CreateTextSearchParserStatement() : 
        this(new KeywordBuilder<ITextSearchParser>(KeyWords.CREATE),
               new KeywordBuilder<ITextSearchParser>(KeyWords.TEXT_SEARCH_PARSER),
                new NameableIdentifierBuilder<ITextSearchParser>(),
               new SpecialCharacterBuilder<ITextSearchParser>
                            (SpecialCharacterTypes.OPEN_PARENTHESIS),
                new TextSearchParserFunctionsClause(),
                new SpecialCharacterBuilder<ITextSearchParser>
                            (SpecialCharacterTypes.CLOSE_PARENTHESIS),
                new StatementTerminatorBuilder<ITextSearchParser>()
                )
        { }
   
    }
    /// <summary>
    /// Builds the node tagged TEXT_SEARCH_PARSER_FUNCTIONS and appends every function group to that
    /// one clause node in order.
    /// </summary>
    public class TextSearchParserFunctionsClause : ClauseBuilder<ITextSearchParser>
    {
        public TextSearchParserFunctionsClause() : base(NonTerminalType.TEXT_SEARCH_PARSER_FUNCTIONS
              )
        {

        }

        /// <summary>
        /// Each group is keyword, equals, schema identifier, dot and function identifier; for start
        /// function f in schema s the first group reads START = s.f followed by a comma.
        /// </summary>
        protected override Node BuildClause(ITextSearchParser parser)
        {
            // The first three groups each end with their own comma because a further group always
            // follows them.
            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode (KeyWords.START),
                NodeFactory.CreateOperatorNode (OperatorTypes.EQUALS),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.StartFunctionSchemaName)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.StartFunction)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.GETTOKEN),
                NodeFactory.CreateOperatorNode(OperatorTypes.EQUALS),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.GetTokenFunctionSchemaName)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.GetTokenFunction)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.END),
                NodeFactory.CreateOperatorNode(OperatorTypes.EQUALS),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.EndFunctionSchemaName)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.EndFunction)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            // LEXTYPES ends without a comma because it may be the last entry; with no headline the
            // body ends START = ..., GETTOKEN = ..., END = ..., LEXTYPES = s.l.
            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.LEXTYPES),
                NodeFactory.CreateOperatorNode(OperatorTypes.EQUALS),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.LexTypesFunctionSchemaName)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.LexTypesFunction)));

            // Only HeadLineFunction is tested, so a set function name with an empty schema name
            // still emits the group.
            if (!String.IsNullOrEmpty(parser.HeadLineFunction))
            {
                // This optional group carries a leading comma, unlike the trailing commas above,
                // so the separator appears only when the entry does.
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                    NodeFactory.CreateKeywordNode(KeyWords.HEADLINE),
                    NodeFactory.CreateOperatorNode(OperatorTypes.EQUALS),
                    NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.HeadLineFunctionSchemaName)),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                    NodeFactory.CreateIdentifierNode(NameUtils.GetName(parser.HeadLineFunction)));   
            }
            return ClauseTypeNode;
        }
    }
}
