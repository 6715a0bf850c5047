/*
 * Emits the comma-separated list of a table's columns. It keeps only scriptable columns,
 * optionally sorts them by name, and builds each column with the injected column builder, putting
 * a comma node between neighbours.
 */
using System.Linq;
using DatabaseObjects;
using Scripting.ParseTree;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table.Builders.TableDefinition
{
    public class ColumnsBuilder<T> : ClauseBuilder<ITable>
    {
        /// <summary>
        /// This builder produces the node for each single column, so the column syntax itself is
        /// defined there.
        /// </summary>
        private ClauseBuilder<IColumn> ColumnBuilder { get; set; }
        private ScriptingOptions ScriptingOptions { get; }

        public ColumnsBuilder(ClauseBuilder<IColumn> columnBuilder, ScriptingOptions scriptingOptions)
            : base(NonTerminalType.TABLE_COLUMNS)
        {
            this.ColumnBuilder = columnBuilder;
            this.ScriptingOptions = scriptingOptions;
        }

        protected override Node BuildClause(ITable table)
        {
            // Columns that are not scriptable are dropped before counting, so they cause neither a
            // column node nor a comma.
            var columns = table.Columns.Where(c => c.IsScriptable).ToList();

            // With no scriptable columns, the bare clause node is returned with no children.
            if (columns.Count() == 0) return this.ClauseTypeNode;

            // Without this option, columns keep the order of table.Columns.
            if (this.ScriptingOptions.OrderColumnsByName) columns = columns.OrderBy(c => c.Name).ToList();

            var node = this.ClauseTypeNode;

            // The first column is added with no comma before it. This loop runs only for index 0.
            for (var i = 0; i < 1; i++) node.AddChild(this.ColumnBuilder.Build(columns[i]));

            // Each later column gets a comma first, so columns a, b and c give a , b , c with no
            // trailing comma.
            for (var i = 1; i < columns.Count(); i++)
            {
                var specialCharacterNode = NodeFactory.CreateSpecialCharacterNode(SpecialCharacterTypes.COMMA);
                node.AddChild(specialCharacterNode);
                node.AddChild(this.ColumnBuilder.Build(columns[i]));
            }

            return node;
        }
    }
}
