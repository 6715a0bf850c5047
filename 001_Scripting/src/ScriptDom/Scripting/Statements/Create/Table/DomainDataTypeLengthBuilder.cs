/*
 * Builds the suffix that follows a domain's data type. It produces a parenthesised length, a
 * parenthesised precision and scale, or one pair of square brackets for each array dimension. The
 * branches are tried in order, and when none matches, a null node is returned.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class DomainDataTypeLengthBuilder : ClauseBuilder<IDomain>
    {
        public DomainDataTypeLengthBuilder() : base(NonTerminalType.DOMAIN_DATATYPE_LENGTH) { }
        protected override Node BuildClause(IDomain domain)
        {
            // Length takes priority over precision. A non-array domain whose MaxLength is anything
            // but -1 gets only the length, even if Precision is also set; MaxLength 50 gives the
            // children ( 50 ).
            if (domain.NumDimensions == 0 && domain.MaxLength != -1)
            {
                return ClauseTypeNode.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                    NodeFactory.CreateNumberConstantNode(domain.MaxLength),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
                );
            }
            else if (domain.Precision != -1 && domain.NumDimensions == 0)
            {
                // This branch is reached only when MaxLength is -1. Precision 10 with Scale 2
                // yields ( 10 , 2 ), and Scale is written as it stands.
                return ClauseTypeNode.AddChildren(
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                        NodeFactory.CreateNumberConstantNode(domain.Precision),
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                        NodeFactory.CreateNumberConstantNode(domain.Scale),
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
                    );
            }
            else if (domain.NumDimensions > 0)
            {
                // Array domains ignore length and precision. NumDimensions 2 appends [ ] [ ] to
                // the clause node.
                for (var i = 0; i < domain.NumDimensions; i++)
                {
                    ClauseTypeNode.AddChildren(
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_SQUARE_BRACKETS),
                        NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_SQUARE_BRACKETS)
                    );
                }
                return ClauseTypeNode;
            }
            // A non-array domain with neither a length nor a precision ends here, and so does a
            // negative dimension count, since every branch above needs NumDimensions of 0 or more.
            return NodeFactory.CreateNullNode();
        }
    }
}
