/*
 * Builds parse-tree nodes for SQL pieces: keywords, identifiers, operators, constants, special
 * characters and expressions. Most helpers create a non-terminal clause whose value is the clause
 * type's display name, then attach terminals through CreateWithChildren. That method calls
 * Node.AddChild, so null and childless non-terminal children are dropped. GetNodeForObject maps a
 * plain value to the matching node kind by its runtime type, and the CreateExpression overloads
 * place the left side, the operator and the right side under one EXPRESSION clause. Operator text
 * and special-character format strings come from the NonTerminals tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scripting.ParseTree
{
    /// <summary>
    /// Intended as a single place to hold logic to translate between readable "sql" and ideally more normalised nodes. *Note that is doesn't currently have a one to one mapping to the grammar specification.
    /// </summary>
    public class NodeFactory
    {
        /// <summary>
        /// The clause's value is the display name, which Node.NonTerminalType later parses back
        /// into the same type.
        /// </summary>
        public Node CreateClause(NonTerminalType clauseType)
        {
            var clauseTypeString = clauseType.DisplayName;
            return CreateNonTerminal(clauseTypeString);
        }

        public Node CreateTerminal(string terminalValue)
        {
            return new Node(NodeType.Terminal, terminalValue);
        }

        /// <summary>
        /// Wraps one keyword's display name as a single terminal under a KEYWORD clause.
        /// </summary>
        public Node CreateKeywordNode(KeyWords keyword)
        {
            return CreateWithChildren(CreateClause(NonTerminalType.KEYWORD),
                                      CreateTerminal(keyword.DisplayName)
                                      );
        }

        public Node CreateNonTerminal(string description=null)
        {
            return new Node(NodeType.NonTerminal,description);
        }

        /// <summary>
        /// A single static node is shared by every CreateEmptyNode call. Because it is a childless
        /// non-terminal, AddChild drops it wherever it is added.
        /// </summary>
        private static Node EmptyNode = new Node(NodeType.NonTerminal, null);

        public Node CreateEmptyNode()
        {
            return EmptyNode;
        }

        public Node CreateWithChildren(Node parent,Node child)
        {
            return CreateWithChildren(parent, new List<Node>() { child });
        }

        public Node CreateNonTerminalWithChildren(NonTerminalType nonTerminalType, params Node[] children)
        {
            return CreateWithChildren(CreateClause(nonTerminalType), children);
        }

        /// <summary>
        /// Changes and returns the given parent. Children are added in list order and are subject
        /// to AddChild's filtering.
        /// </summary>
        public Node CreateWithChildren(Node parent, IList<Node> children)
        {
            foreach (var child in children)
            {
                parent.AddChild(child);
            }
            return parent;
        }

        public Node CreateIdentifierNode(string identifier)
        {
            return CreateWithChildren(CreateClause(NonTerminalType.IDENTIFIER),
                                      CreateTerminal(identifier)
                                      );
        }

        /// <summary>
        /// NONE gives the shared empty node, which disappears once added to a parent, so an
        /// expression built with NONE holds only its two sides.
        /// </summary>
        public Node CreateOperatorNode(OperatorTypes oper)
        {
            if (oper == OperatorTypes.NONE)
            {
                return CreateEmptyNode();
            }
            return CreateWithChildren(CreateClause(NonTerminalType.OPERATOR),
                                      CreateTerminal(NonTerminals.Operators[oper])
                                      );
        }

        public Node CreateStringConstantNode(string constant)
        {
            return CreateWithChildren(CreateClause(NonTerminalType.STRING_CONSTANT),
                                      CreateTerminal(constant)
                                      );
        }

        /// <summary>
        /// The terminal text comes from ToString; for example, the int 42 becomes the terminal
        /// "42".
        /// </summary>
        public Node CreateNumberConstantNode(Object numberConstant)
        {
            return CreateWithChildren(CreateClause(NonTerminalType.NUMBER_CONSTANT),
                                      CreateTerminal(numberConstant.ToString())
                                      );
        }

        /// <summary>
        /// Always places the EQUALS operator between two values, each converted by
        /// GetNodeForObject; for example, ("a", 5) gives a string constant, the operator and a
        /// number constant.
        /// </summary>
        public Node CreateExpression(Object left, Object right)
        {
            return CreateWithChildren(CreateClause(NonTerminalType.EXPRESSION),
                                      new[] {
                                      GetNodeForObject(left),
                                      CreateOperatorNode(OperatorTypes.EQUALS),
                                      GetNodeForObject(right)
                                      });
        }


        /// <summary>
        /// Types are checked in this order: string, int, Node, bool, then any enum. Other types,
        /// such as long or double, and a null value match none of these checks and throw
        /// NotImplementedException.
        /// </summary>
        private Node GetNodeForObject(Object valueObject)
        {
            if(valueObject is string)
            {
                return CreateStringConstantNode(valueObject as string);
            }
            if (valueObject is int)
            {
                return CreateNumberConstantNode(valueObject);
            }
            // A ready-made Node is passed through unchanged, which lets callers nest
            // sub-expressions.
            if (valueObject is Node)
            {
                return valueObject as Node;
            }
            if(valueObject is bool)
            {
                // true and false become the TRUE and FALSE keyword nodes.
                return CreateKeywordNode((bool)valueObject ? KeyWords.TRUE : KeyWords.FALSE);
            }
            if(valueObject is Enum)
            {
                // An enum becomes an identifier holding its member name, taken from Enum.ToString.
                return CreateIdentifierNode((valueObject as Enum).ToString());
            }
            
            throw new NotImplementedException();
        }

        /// <summary>
        /// Places one KEYWORD node for each left value, then the operator, then the right value;
        /// oper defaults to EQUALS when it is null. For example, two keywords and the value 5 give
        /// four children under EXPRESSION.
        /// </summary>
        public Node CreateExpression(IEnumerable<KeyWords> leftValues, Object rightValue, OperatorTypes oper=null)
        {
            oper = oper ?? OperatorTypes.EQUALS;
            var nodes = leftValues.Select(CreateKeywordNode).ToList();
            nodes.Add(CreateOperatorNode(oper));
            nodes.Add(GetNodeForObject(rightValue));
            return CreateWithChildren(CreateClause(NonTerminalType.EXPRESSION),nodes);
        }

        public Node CreateExpression(KeyWords leftValue, Object rightValue, OperatorTypes oper = null)
        {
            oper = oper ?? OperatorTypes.EQUALS;
            return CreateExpression(new[] { leftValue }, rightValue, oper);
        }

        /// <summary>
        /// The table entry for the character is used as a format string, with optionalArg as
        /// argument {0}; an entry without a placeholder ignores it.
        /// </summary>
        public Node CreateSpecialCharacterNode(SpecialCharacterTypes characterType, string optionalArg = "")
        {
            return CreateWithChildren(CreateClause(NonTerminalType.SPECIAL_CHARACTER),
                                      CreateTerminal(string.Format(NonTerminals.SpecialCharacters[characterType], optionalArg))
                                      );
        }

        public Node CreateValueExpression(string valueExpression)
        {
            return CreateWithChildren(CreateClause(NonTerminalType.VALUE_EXPRESSION),
                                      CreateTerminal(valueExpression)
                                      );
        }

        /// <summary>
        /// Unlike the single-keyword form, all keywords share one KEYWORD clause as sibling
        /// terminals. An empty list gives a childless clause that AddChild would drop.
        /// </summary>
        public Node CreateKeywordNode(List<KeyWords> keywords)
        {
            var keyWordNodes = keywords.Select(k => CreateTerminal(k.DisplayName)).ToList();
            return CreateWithChildren(CreateClause(NonTerminalType.KEYWORD),
                                      keyWordNodes
                                      );
        }

        public Node CreateKeywordNode(params KeyWords[] keywords)
        {
            return CreateKeywordNode(keywords.ToList());
        }

        /// <summary>
        /// A null node is a new non-terminal with an empty value and no children, so it is also
        /// dropped when added as a child.
        /// </summary>
        public Node CreateNullNode()
        {
            return CreateNonTerminal();
        }
    }
}
