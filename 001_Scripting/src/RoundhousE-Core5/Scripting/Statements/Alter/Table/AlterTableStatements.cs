/*
 * Declares the ALTER TABLE statements for column-level changes and the clause builders that fill
 * them. Most statements pass the same builders to Statement: ALTER, TABLE, the table name, one
 * column clause builder and a terminator; only the clause builder and difference type vary. The
 * serial statement instead uses only its own builder, which writes several complete statements,
 * each ending in its own semicolon. Every clause builder loops over ColumnsToAlter, appends nodes
 * to the ClauseTypeNode provided by ClauseBuilder and returns that node.
 */
using System;
using DatabaseObjects;
using Scripting.Differences.Interfaces;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using Utils;

namespace Scripting.Statements.Alter.Table;

/// <summary>
/// Column type changes: AlterColumnsDataTypeBuilder supplies the per-column clauses, and the
/// surrounding builders wrap them in ALTER TABLE name and a terminator.
/// </summary>
public class AlterColumnDatatypeStatement : Statement<IColumnsDataTypeDifference>
{
    public AlterColumnDatatypeStatement()
        : base
        (
            new KeywordBuilder<IColumnsDataTypeDifference>(KeyWords.ALTER),
            new KeywordBuilder<IColumnsDataTypeDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IColumnsDataTypeDifference>(),
            new AlterColumnsDataTypeBuilder(),
            new StatementTerminatorBuilder<IColumnsDataTypeDifference>()
        )
    {
    }
}

public class AlterColumnDataTypeMaxLengthStatement : Statement<IColumnsDataTypeMaxLengthDifference>
{
    public AlterColumnDataTypeMaxLengthStatement()
        : base
        (
            new KeywordBuilder<IColumnsDataTypeMaxLengthDifference>(KeyWords.ALTER),
            new KeywordBuilder<IColumnsDataTypeMaxLengthDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IColumnsDataTypeMaxLengthDifference>(),
            new AlterColumnsDataTypeMaxLengthBuilder(),
            new StatementTerminatorBuilder<IColumnsDataTypeMaxLengthDifference>()
        )
    {
    }
}

public class AlterColumnStorageStatement : Statement<IColumnsStorageDifference>
{
    public AlterColumnStorageStatement()
        : base
        (
            new KeywordBuilder<IColumnsStorageDifference>(KeyWords.ALTER),
            new KeywordBuilder<IColumnsStorageDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IColumnsStorageDifference>(),
            new AlterColumnsStorageBuilder(),
            new StatementTerminatorBuilder<IColumnsStorageDifference>()
        )
    {
    }
}

/// <summary>
/// The statement is typed on the concrete ColumnsIdentityDifference rather than an interface,
/// matching the type AlterColumnsIdentityBuilder takes.
/// </summary>
public class AlterColumnIdentityStatement : Statement<ColumnsIdentityDifference>
{
    public AlterColumnIdentityStatement()
        : base
        (
            new KeywordBuilder<ColumnsIdentityDifference>(KeyWords.ALTER),
            new KeywordBuilder<ColumnsIdentityDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<ColumnsIdentityDifference>(),
            new AlterColumnsIdentityBuilder(),
            new StatementTerminatorBuilder<ColumnsIdentityDifference>()
        )
    {
    }
}

public class AlterColumnSerialStatement : Statement<ColumnsSerialDifference>
{
    /// <summary>
    /// There are no keyword, name or terminator builders here, because AlterColumnsSerialBuilder
    /// writes whole statements itself.
    /// </summary>
    public AlterColumnSerialStatement()
        : base
        (
            new AlterColumnsSerialBuilder()
        )
    {
    }
}

internal class AlterColumnsSerialBuilder : ClauseBuilder<ColumnsSerialDifference>
{
    public AlterColumnsSerialBuilder() : base(NonTerminalType.TABLE_COLUMNS)
    { }

    protected override Node BuildClause(ColumnsSerialDifference columnsToAlter)
    {
        // For each column the builder emits three statements in order. It creates the sequence,
        // then points the column default at it and sets NOT NULL, then makes the column own the
        // sequence. The ownership step needs the sequence to exist first.
        for (int i = 0; i < columnsToAlter.ColumnsToAlter.Count; i++)
        {
            var c = columnsToAlter.ColumnsToAlter[i];
            // The sequence name joins table, column and seq with underscores, so table orders and
            // column id give orders_id_seq. NameUtils.GetName then qualifies it with the schema.
            var sequenceName = NameUtils.GetName(columnsToAlter.SchemaName, columnsToAlter.Name + "_" + c.Name + "_seq");

            ClauseTypeNode.AddChildren(
                    NodeFactory.CreateKeywordNode(KeyWords.CREATE, KeyWords.SEQUENCE),
                    NodeFactory.CreateIdentifierNode(sequenceName),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON)
            );

            // The default change and the NOT NULL change share one ALTER TABLE, separated by a
            // comma. The nextval call is assembled as text around the sequence name and passed as
            // an identifier node.
            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.TABLE),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(columnsToAlter.SchemaName, columnsToAlter.Name)),
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(c.Name)),
                NodeFactory.CreateKeywordNode(KeyWords.SET, KeyWords.DEFAULT),
                NodeFactory.CreateIdentifierNode("nextval('" + sequenceName + "')"),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(c.Name)),
                NodeFactory.CreateKeywordNode(KeyWords.SET, KeyWords.NOTNULL),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON)
            );

            // Ownership ties the sequence to table.column. The column part is quoted separately
            // and appended to the schema-qualified table name.
            ClauseTypeNode.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.SEQUENCE),
                NodeFactory.CreateIdentifierNode(sequenceName),
                NodeFactory.CreateKeywordNode(KeyWords.OWNED, KeyWords.BY),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(columnsToAlter.SchemaName, columnsToAlter.Name) + "." + NameUtils.GetName(c.Name)),
                NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.SEMI_COLON)
            );
        }

        return ClauseTypeNode;
    }
}

internal class AlterColumnsIdentityBuilder : ClauseBuilder<ColumnsIdentityDifference>
{
    public AlterColumnsIdentityBuilder() : base(NonTerminalType.TABLE_COLUMNS)
    { }

    /// <summary>
    /// With zero columns nothing is appended, and the empty shared clause node is returned.
    /// </summary>
    protected override Node BuildClause(ColumnsIdentityDifference columnsToAlter)
    {
        for (int i = 0; i < columnsToAlter.ColumnsToAlter.Count; i++)
        {
            // Commas between columns keep all identity changes inside one ALTER TABLE.
            if (i > 0) ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

            var c = columnsToAlter.ColumnsToAlter[i];

            // IdentityCol None gets only DROP IDENTITY for that column.
            if (c.IdentityCol == IdentityColType.None)
            {
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                    NodeFactory.CreateIdentifierNode(NameUtils.GetName(c.Name)),
                    NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.IDENTITY)
                );
            }
            else
            {
                // For any other value, the existing default is dropped before identity is added,
                // as two comma-separated subcommands. GeneratedAlways maps to ALWAYS, and every
                // other non-None value maps to BY DEFAULT.
                ClauseTypeNode.AddChildren(
                    NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                    NodeFactory.CreateIdentifierNode(NameUtils.GetName(c.Name)),
                    NodeFactory.CreateKeywordNode(KeyWords.DROP, KeyWords.DEFAULT),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
                    NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                    NodeFactory.CreateIdentifierNode(NameUtils.GetName(c.Name)),
                    NodeFactory.CreateKeywordNode(KeyWords.ADD, KeyWords.GENERATED, c.IdentityCol == IdentityColType.GeneratedAlways ? KeyWords.ALWAYS : KeyWords.BY_DEFAULT, KeyWords.AS, KeyWords.IDENTITY)
                );
            }
        }

        return ClauseTypeNode;
    }
}

/// <summary>
/// Nullability changes follow the same builder sequence, with AlterColumnsNullableBuilder supplying
/// the per-column clauses.
/// </summary>
public class AlterColumnNullabilityStatement : Statement<IColumnsNullableDifference>
{
    public AlterColumnNullabilityStatement()
        : base
        (
            new KeywordBuilder<IColumnsNullableDifference>(KeyWords.ALTER),
            new KeywordBuilder<IColumnsNullableDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IColumnsNullableDifference>(),
            new AlterColumnsNullableBuilder(),
            new StatementTerminatorBuilder<IColumnsNullableDifference>()
        )
    {
    }
}

public class AlterColumnStatisticsStatement : Statement<IColumnsStatisticsDifference>
{
    public AlterColumnStatisticsStatement()
        : base
        (
            new KeywordBuilder<IColumnsStatisticsDifference>(KeyWords.ALTER),
            new KeywordBuilder<IColumnsStatisticsDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IColumnsStatisticsDifference>(),
            new AlterColumnsStatisticsBuilder(),
            new StatementTerminatorBuilder<IColumnsStatisticsDifference>()
        )
    {
    }
}

public class AlterColumnDefaultStatement : Statement<IColumnsDefaultDifference>
{
    public AlterColumnDefaultStatement()
        : base
        (
            new KeywordBuilder<IColumnsDefaultDifference>(KeyWords.ALTER),
            new KeywordBuilder<IColumnsDefaultDifference>(KeyWords.TABLE),
            new NameableIdentifierBuilder<IColumnsDefaultDifference>(),
            new AlterColumnsDefaultBuilder(),
            new StatementTerminatorBuilder<IColumnsDefaultDifference>()
        )
    {
    }
}

internal class AlterColumnsStorageBuilder : ClauseBuilder<IColumnsStorageDifference>
{
    public AlterColumnsStorageBuilder() : base(NonTerminalType.TABLE_COLUMNS)
    { }

    protected override Node BuildClause(IColumnsStorageDifference columnsToAlter)
    {
        for (int i = 0; i < columnsToAlter.ColumnsToAlter.Count; i++)
        {
            // Commas go between per-column subclauses, so two columns read ALTER COLUMN a SET
            // STORAGE ..., ALTER COLUMN b SET STORAGE ....
            if (i > 0) ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

            ColumnStorageDifference c = columnsToAlter.ColumnsToAlter[i];

            // Each column gets its own ALTER_COLUMN_STORAGE subclause node under the shared clause
            // node. The identity and serial builders instead append their nodes flat.
            var columnsDefinition = NodeFactory.CreateClause(NonTerminalType.ALTER_COLUMN_STORAGE);

            columnsDefinition.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(c.Name)),
                NodeFactory.CreateKeywordNode(KeyWords.SET, KeyWords.STORAGE, GetStorageKeyWord(c.Storage))
            );

            ClauseTypeNode.AddChild(columnsDefinition);
        }

        return ClauseTypeNode;
    }

    /// <summary>
    /// Maps each StorageType to its SQL keyword. A value outside the four named members throws
    /// ArgumentOutOfRangeException, which propagates out of BuildClause.
    /// </summary>
    private KeyWords GetStorageKeyWord(StorageType storageType)
    {
        switch (storageType)
        {
            case StorageType.Extended:
                return KeyWords.EXTENDED;
            case StorageType.External:
                return KeyWords.EXTERNAL;
            case StorageType.Main:
                return KeyWords.MAIN;
            case StorageType.Plain:
                return KeyWords.PLAIN;
            default:
                throw new ArgumentOutOfRangeException(nameof(storageType));
        }
    }
}

internal class AlterColumnsStatisticsBuilder : ClauseBuilder<IColumnsStatisticsDifference>
{
    public AlterColumnsStatisticsBuilder() : base(NonTerminalType.TABLE_COLUMNS)
    { }

    protected override Node BuildClause(IColumnsStatisticsDifference columnsToAlter)
    {
        for (int i = 0; i < columnsToAlter.ColumnsToAlter.Count; i++)
        {
            if (i > 0) ClauseTypeNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));

            var c = columnsToAlter.ColumnsToAlter[i];

            // As with storage, each column is wrapped in its own ALTER_COLUMN_STATISTICS subclause
            // node.
            var columnsDefinition = NodeFactory.CreateClause(NonTerminalType.ALTER_COLUMN_STATISTICS);

            // The statistics target is written as a number constant after SET STATISTICS, for
            // example ALTER COLUMN a SET STATISTICS 500.
            columnsDefinition.AddChildren(
                NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.COLUMN),
                NodeFactory.CreateIdentifierNode(NameUtils.GetName(c.Name)),
                NodeFactory.CreateKeywordNode(KeyWords.SET, KeyWords.STATISTICS),
                NodeFactory.CreateNumberConstantNode(c.Statistics)
            );

            ClauseTypeNode.AddChild(columnsDefinition);
        }

        return ClauseTypeNode;
    }
}
