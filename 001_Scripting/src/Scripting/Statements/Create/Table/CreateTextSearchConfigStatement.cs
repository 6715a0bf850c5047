/*
 * Describes CREATE TEXT SEARCH CONFIGURATION as a chain of clause builders over an
 * ITextSearchConfiguration. The statement class only fixes the sequence of builders, and
 * ConfigurationParserClause supplies the PARSER = schema.name part between the parentheses.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Utils;

namespace Scripting.Statements.Create.Table
{
    public class CreateTextSearchConfigStatement :
      Statement<ITextSearchConfiguration>
    {
        /// <summary>
        /// Accepts any builder sequence, so callers can compose a variant statement; the
        /// parameterless constructor supplies the standard one.
        /// </summary>
        public CreateTextSearchConfigStatement(params ClauseBuilder<ITextSearchConfiguration>[] clauseBuilders) : base(clauseBuilders)
        {            
        }

        public CreateTextSearchConfigStatement() : 
        this(new KeywordBuilder<ITextSearchConfiguration>(KeyWords.CREATE),
               new KeywordBuilder<ITextSearchConfiguration>(KeyWords.TEXT_SEARCH_CONFIGURATION),
                new NameableIdentifierBuilder<ITextSearchConfiguration>(),
               new SpecialCharacterBuilder<ITextSearchConfiguration>
                            (SpecialCharacterTypes.OPEN_PARENTHESIS),
                new ConfigurationParserClause(),
                new SpecialCharacterBuilder<ITextSearchConfiguration>
                            (SpecialCharacterTypes.CLOSE_PARENTHESIS),
                new StatementTerminatorBuilder<ITextSearchConfiguration>()
                )
        { }
   
    }
    public class ConfigurationParserClause : ClauseBuilder<ITextSearchConfiguration>
    {
        public ConfigurationParserClause() : base(NonTerminalType.TEXT_SEARCH_CONFIG_PARSER
              )
        {

        }

        /// <summary>
        /// Adds keyword, equals, schema identifier, dot and parser identifier as children of the
        /// clause node, giving PARSER = s.p for schema s and parser p; the schema and parser names
        /// each pass through NameUtils.GetName separately.
        /// </summary>
        protected override Node BuildClause(ITextSearchConfiguration config)
        {
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode (KeyWords.PARSER),
                NodeFactory.CreateOperatorNode (OperatorTypes.EQUALS),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(config.ParserSchema)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(config.ParserName)));
        }
    }
}
