/*
 * Writes the operator name as one raw terminal, prefixed with the schema and a dot only when a
 * schema name is set; it does not go through NameUtils.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class OperatorNameClause : ClauseBuilder<IOperator>
{
    public OperatorNameClause() : base(
        NonTerminalType.IDENTIFIER)
    {
    }

    protected override Node BuildClause(IOperator op)
    {
        string opName = string.IsNullOrWhiteSpace(op.SchemaName) ? op.Name : op.SchemaName + "." + op.Name;
        return this.NodeFactory.CreateTerminal(opName);
    }
}
