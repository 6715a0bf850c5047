/*
 * Builds CREATE TYPE name AS ( col type, ... ); for a composite type, followed by owner, privilege
 * and comment clauses. The definition clause is made of its own sub-builders: an open parenthesis,
 * the column list and a close parenthesis, each tagged with its own non-terminal type. The column
 * builder walks the columns in order. For each column it emits a comma (except before the first),
 * the column name, then the data type. An array type is cut down to its element type and followed
 * by a single [].
 */
using System.Linq;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using Scripting.Statements.Create.Table.Builders;
using Snapshotting;

namespace Scripting.Statements.Create.Table;

public class CreateCompositeTypeStatement : Statement<ICompositeType>
{
    /// <summary>
    /// Builders placed after the terminator add follow-up statements. The comment builder names the
    /// object kind as TYPE.
    /// </summary>
    public CreateCompositeTypeStatement(ScriptingOptions scriptingOptions) : base(new ClauseBuilder<ICompositeType>[]
    {
        new KeywordBuilder<ICompositeType>(KeyWords.CREATE),
        new KeywordBuilder<ICompositeType>(KeyWords.TYPE),
        new NameableIdentifierBuilder<ICompositeType>(),
        new KeywordBuilder<ICompositeType>(KeyWords.AS),
        new CompositeTypeDefinitionClause(),
        new StatementTerminatorBuilder<ICompositeType>(),
        new AlterCompositeTypeOwner(scriptingOptions ?? new()),
        new PrivilegesBuilder<ICompositeType>(KeyWords.TYPE, scriptingOptions),
        new CommentOnObjectBuilder<ICompositeType>(_ => KeyWords.TYPE),
    })
    {
    }
}

public class CompositeTypeDefinitionClause : ClauseBuilder<ICompositeType>
{
    public CompositeTypeDefinitionClause() : base(NonTerminalType.COMPOSITE_TYPE_DEFINITION,
        new ClauseBuilder<ICompositeType>[]
        {
            new SpecialCharacterBuilder<ICompositeType>(SpecialCharacterTypes.OPEN_PARENTHESIS, NonTerminalType.COMPOSITE_TYPE_DEFINITION_OPEN_PARENTHESIS),
            new CompositeTypeColumnsBuilder(),
            new SpecialCharacterBuilder<ICompositeType>(SpecialCharacterTypes.CLOSE_PARENTHESIS, NonTerminalType.COMPOSITE_TYPE_DEFINITION_CLOSE_PARENTHESIS),
        })
    {}
}

public class CompositeTypeColumnsBuilder : ClauseBuilder<ICompositeType>
{
    public CompositeTypeColumnsBuilder() : base(NonTerminalType.COMPOSITE_TYPE_DEFINITION_COLUMNS)
    {
        
    }
    
    protected override Node BuildClause(ICompositeType compositeType)
    {
        var columns = compositeType.Columns;
        // With no columns the bare node is returned, so the surrounding parentheses enclose
        // nothing.
        if (columns.Count == 0)
        {
            return ClauseTypeNode;
        }
        
        var columnsNode = ClauseTypeNode;
        for (var i = 0; i < columns.Count; i++)
        {
            // Commas go only between columns: with three columns, one goes before the second and
            // one before the third.
            if (i > 0)
            {
                columnsNode.AddChild(NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA));
            }
            // The column clause holds only the name. The type nodes below are added to columnsNode
            // after it, as its siblings.
            columnsNode .AddChild(NodeFactory.CreateClause(NonTerminalType.COMPOSITE_TYPE_COLUMN)
                .AddChildren(new []
                {
                    NodeFactory.CreateIdentifierNode(NameUtils.GetName(columns[i])),
                })
            );
            // Either flag marks an array. For example, _int4 and int4[] both become int4, then a
            // single [ ] is appended whatever NumDimensions is.
            if (columns[i].IsArray || columns[i].NumDimensions > 0)
            {
                var dataType = columns[i].DataType;
                // strip array designators from data type name
                if (dataType.StartsWith("_"))
                {
                    dataType = dataType.Substring(1);
                }
                if (dataType.EndsWith("[]"))
                {
                    dataType = dataType.Substring(0, dataType.Length - 2);
                }
                columnsNode.AddChildren(new Node[]
                {
                    NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeName(new DatabaseObjectName
                    {
                        Name = dataType,
                        SchemaName = columns[i].DataTypeSchema,
                    })),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_SQUARE_BRACKETS),
                    NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_SQUARE_BRACKETS),
                });
            }
            else
            {
                // For a non-array column, the stored data type and its schema go through
                // GetDatatypeName unchanged.
                columnsNode.AddChild(NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeName(new DatabaseObjectName
                {
                    Name = columns[i].DataType,
                    SchemaName = columns[i].DataTypeSchema,
                })));
            }
        }
        return columnsNode;
    }
}
