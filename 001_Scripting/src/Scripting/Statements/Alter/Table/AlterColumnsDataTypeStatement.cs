/*
 * Emits the column list of an ALTER TABLE that changes column types. Each column is written as
 * ALTER COLUMN name SET DATA TYPE, then the type clause from DataTypeBuilder, then a USING cast
 * from the column to that type. Each entry is an ALTER_COLUMN_DATATYPE sub-clause, and entries are
 * comma-separated in ClauseTypeNode.
 */
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Scripting.Statements.Create.Table.Builders.TableDefinition;

namespace Scripting.Statements.Alter.Table;

internal class AlterColumnsDataTypeBuilder : ClauseBuilder<IColumnsDataTypeDifference>
{
    public AlterColumnsDataTypeBuilder()
        : base(NonTerminalType.TABLE_COLUMNS)
    {
    }

    protected override Node BuildClause(IColumnsDataTypeDifference alterColumnsDatatype)
    {
        for (var i = 0; i < alterColumnsDatatype.ColumnsToAlterDataType.Count; ++i)
        {
            if (i > 0)
                ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

            var columnChange = alterColumnsDatatype.ColumnsToAlterDataType[i];
            var alterClause = NodeFactory.CreateClause(NonTerminalType.ALTER_COLUMN_DATATYPE);
            // The name is resolved once because it is used twice: after ALTER COLUMN and inside
            // the USING cast.
            var columnName = NameUtils.GetName(columnChange.Name);
            var datatypeClause = new DataTypeBuilder().Build(columnChange.ColumnToAlter);
            // The cast is one identifier built by joining the name, "::" and the result of
            // GetDataTypeName. For example, column price with a type name of numeric gives USING
            // price::numeric.
            alterClause.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode(columnName),
                NodeFactory.CreateKeywordNode(KeyWords.SET, KeyWords.DATA, KeyWords.TYPE),
                datatypeClause,
                NodeFactory.CreateKeywordNode(KeyWords.USING),
                NodeFactory.CreateIdentifierNode(columnName + "::" + new DataTypeBuilder().GetDataTypeName(columnChange.ColumnToAlter))
                );
            ClauseTypeNode.AddChild(alterClause);
        }

        return ClauseTypeNode;
    }
}
