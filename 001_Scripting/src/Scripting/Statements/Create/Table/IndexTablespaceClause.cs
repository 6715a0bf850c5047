/*
 * Adds TABLESPACE name to CREATE INDEX using the options given at construction, with the same
 * rules as CreateIndexSqlWriter. The clause is skipped when the options ignore tablespaces, when
 * the tablespace is blank, or when it equals pg_default in any letter case.
 */
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table;

public class IndexTablespaceClause : ClauseBuilder<IIndex>
{
    public IndexTablespaceClause(ScriptingOptions scriptingOptions) : base(
        NonTerminalType.INDEX_TABLESPACE)
    {
        this.ScriptingOptions = scriptingOptions;
    }

    private ScriptingOptions ScriptingOptions { get; }

    protected override Node BuildClause(IIndex index)
    {
        if (this.ScriptingOptions.IgnoreTablespace || string.IsNullOrWhiteSpace(index.Tablespace) || string.Equals(index.Tablespace, "pg_default", StringComparison.OrdinalIgnoreCase))
        {
            return this.ClauseTypeNode;
        }

        return this.ClauseTypeNode.AddChildren(this.NodeFactory.CreateKeywordNode(KeyWords.TABLESPACE), this.NodeFactory.CreateIdentifierNode(index.Tablespace));
    }
}
