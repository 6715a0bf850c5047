/*
 * Describes CREATE TEXT SEARCH DICTIONARY as a chain of clause builders over an
 * ITextSearchDictionary. The builders run in this order: CREATE, the object keyword, the name, an
 * opening parenthesis, the options clause, a closing parenthesis and the terminator.
 * TextSearchDictionaryOptionsClause produces the TEMPLATE reference and any init options inside
 * the parentheses.
 */
using System;
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Utils;

namespace Scripting.Statements.Create.Table
{
    public class CreateTextSearchDictionaryStatement :
      Statement<ITextSearchDictionary>
    {
        public CreateTextSearchDictionaryStatement(params ClauseBuilder<ITextSearchDictionary>[] clauseBuilders) : base(clauseBuilders)
        {            
        }

        public CreateTextSearchDictionaryStatement() : 
        this(new KeywordBuilder<ITextSearchDictionary>(KeyWords.CREATE),
               new KeywordBuilder<ITextSearchDictionary>(KeyWords.TEXT_SEARCH_DICTIONARY),
                new NameableIdentifierBuilder<ITextSearchDictionary>(),
               new SpecialCharacterBuilder<ITextSearchDictionary>
                            (SpecialCharacterTypes.OPEN_PARENTHESIS),
                new TextSearchDictionaryOptionsClause(),
                new SpecialCharacterBuilder<ITextSearchDictionary>
                            (SpecialCharacterTypes.CLOSE_PARENTHESIS),
                new StatementTerminatorBuilder<ITextSearchDictionary>()
                )
        { }
   
    }
    public class TextSearchDictionaryOptionsClause : ClauseBuilder<ITextSearchDictionary>
    {
        public TextSearchDictionaryOptionsClause() : base(NonTerminalType.TEXT_SEARCH_DICTIONARY_OPTIONS
              )
        {

        }

        protected override Node BuildClause(ITextSearchDictionary dictionary)
        {
            // TEMPLATE = schema.template is emitted for every dictionary, even when the template
            // fields are empty.
            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode (KeyWords.TEMPLATE),
                NodeFactory.CreateOperatorNode (OperatorTypes.EQUALS),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(dictionary.TemplateSchema)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.DOT),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(dictionary.TemplateName)));

            // Null or empty InitOptions adds nothing, leaving only the TEMPLATE part.
            if (!String.IsNullOrEmpty(dictionary.InitOptions))
            {
                // The options text follows a comma as one identifier node taken verbatim, not
                // passed through NameUtils.GetName, so any quoting or formatting it needs must
                // already be in the stored string.
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                    NodeFactory.CreateIdentifierNode(dictionary.InitOptions));   
            }
            return ClauseTypeNode;
        }
    }
}
