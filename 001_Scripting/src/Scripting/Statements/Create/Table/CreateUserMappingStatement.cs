/*
 * Assembles CREATE USER MAPPING FOR user SERVER server as a parse tree from an ordered list of
 * clause builders. Each builder adds its nodes in turn, and the statement terminator comes last.
 * The options clause adds nodes only when the mapping has an options string.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table {

    public class CreateUserMappingStatement : Statement<IUserMapping> {
        /// <summary>
        /// Lets callers supply their own clause sequence; the parameterless constructor passes the
        /// default order.
        /// </summary>
        public CreateUserMappingStatement(params ClauseBuilder<IUserMapping>[] clauseBuilders) : base(clauseBuilders) {
        }

        public CreateUserMappingStatement() : this(
            new KeywordBuilder<IUserMapping>(KeyWords.CREATE),
            new KeywordBuilder<IUserMapping>(KeyWords.USER_MAPPING),
            new KeywordBuilder<IUserMapping>(KeyWords.FOR),
            new IdentifierBuilder<IUserMapping>(u => u.UserName),
            new KeywordBuilder<IUserMapping>(KeyWords.SERVER),
            new IdentifierBuilder<IUserMapping>(u => u.ServerName),
            new UserMappingOptionsClause(),
            new StatementTerminatorBuilder<IUserMapping>()
        ) {
        }
    }

    public class UserMappingOptionsClause : ClauseBuilder<IUserMapping> {

        public UserMappingOptionsClause() : base(NonTerminalType.USER_MAPPING_OPTIONS)
        {
        }

        protected override Node BuildClause(IUserMapping userMapping) {
            // A null or empty Options string still returns the clause node, just with no children,
            // so the tree keeps the same clause positions.
            if (string.IsNullOrEmpty(userMapping.Options)) {
                return ClauseTypeNode;
            }
            // The whole options string becomes one identifier node between the parentheses and is
            // not split into pairs, so it must already have the exact text that belongs inside
            // OPTIONS ( ... ).
            return ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.OPTIONS),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS, ""),
                NodeFactory.CreateIdentifierNode(userMapping.Options),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS, "")
            );

        }
    }
}
