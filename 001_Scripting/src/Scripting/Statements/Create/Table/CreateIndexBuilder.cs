/*
 * Adapts index creation to the clause-builder pipeline. For a drop-and-recreate difference, it
 * builds a fresh CreateIndexStatement with the stored options and returns the node tree for the
 * index to create.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

using Scripting.Differences.Interfaces;

public class CreateIndexBuilder : ClauseBuilder<DropAndRecreateIndex>
{
    public CreateIndexBuilder(ScriptingOptions options) : base(NonTerminalType.CREATE_INDEX)
    {
        this.Options = options;
    }
    
    private ScriptingOptions Options { get; }

    protected override Node BuildClause(DropAndRecreateIndex dropAndRecreateIndex)
    {
        CreateIndexStatement c = new (this.Options);
        return c.Build(dropAndRecreateIndex.IndexToCreate);
    }
}
