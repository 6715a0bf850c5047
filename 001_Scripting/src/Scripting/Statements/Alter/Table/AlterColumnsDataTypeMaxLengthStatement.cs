/*
 * Produces the column list of an ALTER TABLE that changes a column type's length. Each column is
 * written as ALTER COLUMN name SET DATA TYPE type, followed by the new maximum length in
 * parentheses when that length is above one. Each entry is an ALTER_COLUMN_DATATYPE_MAX_LENGTH
 * sub-clause, and entries are comma-separated in ClauseTypeNode.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table;

internal class AlterColumnsDataTypeMaxLengthBuilder : ClauseBuilder<IColumnsDataTypeMaxLengthDifference>
{
    public AlterColumnsDataTypeMaxLengthBuilder()
        : base(NonTerminalType.TABLE_COLUMNS)
    {
    }

    protected override Node BuildClause(IColumnsDataTypeMaxLengthDifference alterColumnsDatatype)
    {
        for (var i = 0; i < alterColumnsDatatype.ColumnsToAlterDataTypeMaxLength.Count; ++i)
        {
            if (i > 0)
                ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            var columnChange = alterColumnsDatatype.ColumnsToAlterDataTypeMaxLength[i];
            var alterClause = NodeFactory.CreateClause(NonTerminalType.ALTER_COLUMN_DATATYPE_MAX_LENGTH);
            // The type name is rebuilt as a DatabaseObjectName from DataType and DataTypeSchema,
            // so NameUtils.GetDatatypeName receives both the name and the schema.
            alterClause.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(columnChange.Name)),
                NodeFactory.CreateKeywordNode(KeyWords.SET, KeyWords.DATA, KeyWords.TYPE),
                NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeName(new DatabaseObjectName{Name = columnChange.DataType, SchemaName = columnChange.DataTypeSchema}))
            );
            // A length of 1 or less writes no parentheses. For example, NewMaxLength 255 gives
            // type(255), while 1 or 0 gives the bare type name.
            if (columnChange.NewMaxLength > 1)
            {
                alterClause.AddChildren(
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
                    NodeFactory.CreateNumberConstantNode(columnChange.NewMaxLength),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS)
                );
            }

            ClauseTypeNode.AddChild(alterClause);
        }

        return ClauseTypeNode;
    }
}
