/*
 * Turns an aggregate into a parse tree for CREATE AGGREGATE name (argtype) (SFUNC = ..., STYPE =
 * ...); and, unless owners are ignored, a second statement ALTER AGGREGATE ... OWNER TO owner;.
 * Each statement is an ordered list of clause builders, and each builder makes one node from the
 * same aggregate, so the order of the list is the order of the SQL. The argument-type clause and
 * the owner clause work out the argument type in the same way, so the ALTER names the same
 * signature that the CREATE declared.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;
using Snapshotting;

namespace Scripting.Statements.Create.Table;

public class CreateAggregateStatement : Statement<IAggregate>
{
    /// <summary>
    /// A null options object is replaced with default options, so the owner clause can always read
    /// IgnoreOwner. The owner builder comes after the terminator, so its ALTER is written as a
    /// separate statement after the CREATE.
    /// </summary>
    public CreateAggregateStatement(ScriptingOptions scriptingOptions) : base(new ClauseBuilder<IAggregate>[]
    {
        new KeywordBuilder<IAggregate>(KeyWords.CREATE),
        new KeywordBuilder<IAggregate>(KeyWords.AGGREGATE),
        new NameableIdentifierBuilder<IAggregate>(),
        new AggregateArgumentDataTypeClause(),
        new AggregateDefinitionClause(),
        new StatementTerminatorBuilder<IAggregate>(),
        new AlterAggregateOwner(scriptingOptions ?? new()),
    })
    {
        
    }
}

public class AggregateArgumentDataTypeClause : ClauseBuilder<IAggregate>
{
    public AggregateArgumentDataTypeClause() : base(NonTerminalType.AGGREGATE_ARGUMENT)
    {
        
    }
    
    /// <summary>
    /// A missing or whitespace-only argument type becomes *, giving (*). Otherwise the name and
    /// schema are formatted by NameUtils.GetDatatypeName and wrapped in parentheses.
    /// </summary>
    protected override Node BuildClause(IAggregate aggregate)
    {
        var argTypeName = !string.IsNullOrWhiteSpace(aggregate.ArgTypeName)
            ? NameUtils.GetDatatypeName(new DatabaseObjectName { Name = aggregate.ArgTypeName, SchemaName = aggregate.ArgTypeSchema })
            : "*";
        
        ClauseTypeNode.AddChildren(new Node[]
        {
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
            NodeFactory.CreateIdentifierNode(argTypeName),
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS),
        });
        return ClauseTypeNode;
    }
}

public class AlterAggregateOwner : ClauseBuilder<IAggregate>
{
    /// <summary>
    /// Only IgnoreOwner is read from these options.
    /// </summary>
    private readonly ScriptingOptions _options;
    public AlterAggregateOwner(ScriptingOptions options) : base(NonTerminalType.OBJECT_OWNER)
    {
        _options = options;
    }
    
    protected override Node BuildClause(IAggregate aggregate)
    {
        if (_options.IgnoreOwner)
        {
            // no owner clause - don't add any nodes
            return ClauseTypeNode;
        }
        
        // extract the name of the aggregate's argument datatype
        var argTypeName = !string.IsNullOrWhiteSpace(aggregate.ArgTypeName)
            ? NameUtils.GetDatatypeName(new DatabaseObjectName { Name = aggregate.ArgTypeName, SchemaName = aggregate.ArgTypeSchema })
            : "*";
        
        // The clause builds its own terminator node because it is a whole statement in itself,
        // appended after the CREATE statement's terminator.
        return ClauseTypeNode.AddChildren(new Node[]
        {
            NodeFactory.CreateKeywordNode(KeyWords.ALTER, KeyWords.AGGREGATE),
            NodeFactory.CreateIdentifierNode(NameUtils.GetName(aggregate)),
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
            NodeFactory.CreateIdentifierNode(argTypeName),
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS),
            NodeFactory.CreateKeywordNode(KeyWords.OWNER, KeyWords.TO),
            NodeFactory.CreateIdentifierNode(aggregate.Owner),
            new StatementTerminatorBuilder<IAggregate>().Build(aggregate)
        });
    }
}

public class AggregateDefinitionClause : ClauseBuilder<IAggregate>
{
    public AggregateDefinitionClause() : base(NonTerminalType.AGGREGATE_DEFINITION)
    {
        
    }
    
    protected override Node BuildClause(IAggregate aggregate)
    {
        // The state transition function and the state type are each split into a name and a schema
        // and formatted by GetDatatypeName, which gives (SFUNC = f, STYPE = t).
        var sFuncName = new DatabaseObjectName { Name = aggregate.SFuncName, SchemaName = aggregate.SFuncSchema };
        var sTypeName = new DatabaseObjectName { Name = aggregate.STypeName, SchemaName = aggregate.STypeSchema };
        
        ClauseTypeNode.AddChildren(new Node[]
        {
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.OPEN_PARENTHESIS),
            NodeFactory.CreateExpression(KeyWords.SFUNC, NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeName(sFuncName)), OperatorTypes.EQUALS),
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA),
            NodeFactory.CreateExpression(KeyWords.STYPE, NodeFactory.CreateIdentifierNode(NameUtils.GetDatatypeName(sTypeName)), OperatorTypes.EQUALS),
            NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.CLOSE_PARENTHESIS),
        });
        return ClauseTypeNode;
    }
}
