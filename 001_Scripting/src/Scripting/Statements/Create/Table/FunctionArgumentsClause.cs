/*
 * Builds the parenthesised argument list of a function signature as parse-tree nodes. Arguments in
 * TABLE mode are left out. The rest are separated by commas, and each gets an optional mode
 * keyword, an optional name, a schema-qualified base type, [] for arrays and an optional DEFAULT
 * value. GetArgModeKeyWord maps a mode to its keyword.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class FunctionArgumentsClause : ClauseBuilder<IFunction>
{
    public FunctionArgumentsClause() : base(
        NonTerminalType.FUNCTION_ARGUMENTS)
    {
    }

    protected override Node BuildClause(IFunction function)
    {
        this.ClauseTypeNode.AddChild(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS, ""));

        // TABLE-mode arguments are excluded; ( a IN int, b OUT text, c TABLE int ) yields ( a int
        // , OUT b text ).
        var outputArgs = function.Arguments.Where(a => a.ArgumentMode != ArgMode.TABLE).ToList();

        for (int argIndex = 0; argIndex < outputArgs.Count; argIndex++)
        {
            if (argIndex > 0)
            {
                this.ClauseTypeNode.AddChild(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA, ""));
            }

            var a = outputArgs[argIndex];

            // IN is the implied mode, so its keyword is omitted.
            if (a.ArgumentMode != ArgMode.IN)
            {
                this.ClauseTypeNode.AddChild(this.NodeFactory.CreateKeywordNode(this.GetArgModeKeyWord(a.ArgumentMode)));
            }

            if (!string.IsNullOrWhiteSpace(a.Name))
            {
                this.ClauseTypeNode.AddChild(this.NodeFactory.CreateIdentifierNode(NameUtils.GetName(a.Name)));
            }

            string argType = NameUtils.GetArgumentBaseTypeName(a);
            this.ClauseTypeNode.AddChild(
                this.NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeName(new DatabaseObjectName { Name = argType, SchemaName = a.SchemaName })));

            // The array brackets follow the base type name rather than being part of it.
            if (a.IsArray)
            {
                this.ClauseTypeNode.AddChildren(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_SQUARE_BRACKETS, ""),
                    this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_SQUARE_BRACKETS, ""));
            }

            if (!string.IsNullOrWhiteSpace(a.Default))
            {
                this.ClauseTypeNode.AddChildren(this.NodeFactory.CreateKeywordNode(KeyWords.DEFAULT),
                    this.NodeFactory.CreateValueExpression(a.Default));
            }
        }

        return this.ClauseTypeNode.AddChild(this.NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS, ""));
    }

    private KeyWords GetArgModeKeyWord(ArgMode argMode)
    {
        if (argMode == ArgMode.INOUT)
        {
            return KeyWords.INOUT;
        }

        if (argMode == ArgMode.OUT)
        {
            return KeyWords.OUT;
        }

        if (argMode == ArgMode.VARIADIC)
        {
            return KeyWords.VARIADIC;
        }

        // Any mode not matched above maps to IN.
        return KeyWords.IN;
    }
}
