/*
 * Composes ALTER TABLE <name>, then a cluster clause, then a terminator from an
 * ITableClusterDifference. ClusteredOnIndexBuilder chooses the clause from ClusteredOn. A blank
 * value produces SET WITHOUT CLUSTER, and any other value produces CLUSTER ON <index>.
 */
using Scripting.Differences.Interfaces;
using Scripting.Statements.Clauses;

namespace Scripting.Statements.Alter.Table
{
    public class AlterTableClusterStatement() : Statement<ITableClusterDifference>
        (new KeywordBuilder<ITableClusterDifference>(KeyWords.ALTER),
         new KeywordBuilder<ITableClusterDifference>(KeyWords.TABLE),
         new NameableIdentifierBuilder<ITableClusterDifference>(),
         new ClusteredOnIndexBuilder(),
         new StatementTerminatorBuilder<ITableClusterDifference>()
        )
    { }

    internal class ClusteredOnIndexBuilder() : ClauseBuilder<ITableClusterDifference>(NonTerminalType.TABLE_CLUSTER_ON)
    {
        protected override ParseTree.Node BuildClause(ITableClusterDifference clusteredOnDifference)
        {
            // Blank covers null, empty and whitespace-only values. This branch returns a
            // standalone keyword node and does not attach it to ClauseTypeNode.
            if (string.IsNullOrWhiteSpace(clusteredOnDifference.ClusteredOn))
                return NodeFactory.CreateKeywordNode(KeyWords.SET, KeyWords.WITHOUT, KeyWords.CLUSTER);

            // For example, a ClusteredOn of idx_a gives the clause node two children: the CLUSTER
            // ON keywords and the identifier idx_a.
            return ClauseTypeNode.AddChildren([
                NodeFactory.CreateKeywordNode(KeyWords.CLUSTER, KeyWords.ON),
                NodeFactory.CreateIdentifierNode(clusteredOnDifference.ClusteredOn)
                ]);
        }
    }
}
