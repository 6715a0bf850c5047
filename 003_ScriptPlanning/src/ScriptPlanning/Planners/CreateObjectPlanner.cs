/*
 * Turns comparisons into statements on a ScriptPlan. It holds a generic create planner, drop
 * planners for materialized views and enums, and a planner that wraps the plan in a transaction.
 * The first three take one object per comparison, build its text and register it with
 * AddScriptStatement along with the comparison. The transaction planner edits Changes and
 * DependencyOrder directly and has to keep the two aligned.
 */
using System;
using Scripting;
using Scripting.Statements.Create.Table;
using Scripting.Differences.Interfaces;
using Comparison;
using Utils;
using DatabaseObjects;

namespace ScriptPlanning {
    public class CreateObjectPlanner<T> : Planner, IAlterPlanner<T> where T : class, INameable {
        public CreateObjectPlanner(StatementType statementType, Func<Statement<T>> statementBuilder = null, Func<Comparison.Comparison<T>, bool> objectFilter = null, Func<T, ScriptingOptions, string> directWriter = null) {
            StatementType = statementType;
            StatementBuilder = statementBuilder;
            // With no filter given, every comparison is planned.
            objectFilter = objectFilter ?? ( c => true );
            ObjectFilter = objectFilter;
            DirectWriter = directWriter;
        }
        private StatementType StatementType { get; }
        private Func<Statement<T>> StatementBuilder { get; }
        public Func<Comparison.Comparison<T>, bool> ObjectFilter { get; }
        private Func<T, ScriptingOptions, string> DirectWriter { get;  }
        /// <summary>
        /// Built from StatementBuilder on first use and reused for every later object of this
        /// planner. Either directWriter or statementBuilder has to be supplied, because with
        /// neither the builder call fails.
        /// </summary>
        Statement<T> m_Statement;
        public void Plan(ScriptPlan script, ScriptingOptions scriptingOptions, Comparison.Comparison<T> toBeCreated) {
            if (!ObjectFilter(toBeCreated)) {
                return;
            }
            // When deploying to X, the Y object is preferred; otherwise the X object is. Each
            // falls back to the other side when null.
            var obj = ( ( script.Direction == ScriptingDirection.DeployingToX ? toBeCreated.YObject ?? toBeCreated.XObject : toBeCreated.XObject ?? toBeCreated.YObject ) as T );
            // A DirectWriter takes precedence and produces the text straight from the object and
            // options; otherwise the cached statement builds it.
            var statement = (DirectWriter != null) ? (new ScriptStatement(StatementType, DirectWriter(obj, scriptingOptions))) : new ScriptStatement(( m_Statement ?? ( m_Statement = StatementBuilder() ) ).Build(obj), StatementType);
            script.AddScriptStatement(statement, obj, toBeCreated);
        }
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions) {
            ObjectsToBeCreated<T>(script).ForEach(c => { Plan(script, scriptingOptions, c); });
        }
    }

    public class DropMaterializedViewPlanner : Planner {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions) {
            ObjectsToBeDropped<IMaterializedView>(script).ForEach(mViewComparison => {
                // The drop planners read X first and ignore the script direction, unlike the
                // create planner.
                var mView = ( ( mViewComparison.XObject ?? mViewComparison.YObject ) as IMaterializedView );
                var dropStatement = new DropMaterializedViewStatement();
                var statement = new ScriptStatement(dropStatement.Build(mView), StatementType.DropMaterializedView);
                script.AddScriptStatement(statement, mView, mViewComparison);
            });
        }
    }

    public class DropEnumPlanner : Planner {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions) {
            ObjectsToBeDropped<IEnum>(script).ForEach(enumComparison => {
                var enm = ( ( enumComparison.XObject ?? enumComparison.YObject ) as IEnum );
                var dropStatement = new DropEnumStatement();
                var statement = new ScriptStatement(dropStatement.Build(enm), StatementType.DropEnum);
                script.AddScriptStatement(statement, enm, enumComparison);
            });
        }
    }

    public class TransactionPlanner : Planner {
        public override void Plan(ScriptPlan script, ScriptingOptions scriptingOptions) {
            
            var nodeFactory = new Scripting.ParseTree.NodeFactory();

            // The same terminator node becomes a child of both the BEGIN and COMMIT nodes.
            var terminator = nodeFactory.CreateClause(NonTerminalType.STATEMENT_TERMINATOR).AddChildren(
                nodeFactory.CreateSpecialCharacterNode(Scripting.SpecialCharacterTypes.SEMI_COLON, "")
            );

            var beginNonTerminal = nodeFactory.CreateNonTerminal("BEGIN TRANSACTION");
            beginNonTerminal.AddChildren(
                nodeFactory.CreateKeywordNode(new KeyWords[] { KeyWords.BEGIN, KeyWords.TRANSACTION }),
                terminator
            );
            var commitNonTerminal = nodeFactory.CreateNonTerminal("COMMIT TRANSACTION");
            commitNonTerminal.AddChildren(
                nodeFactory.CreateKeywordNode(new KeyWords[] { KeyWords.COMMIT, KeyWords.TRANSACTION }),
                terminator
            );

            // Inserting BEGIN at position 0 shifts every existing change up by one.
            script.Changes.Insert(0, new ScriptChange(new ScriptStatement(beginNonTerminal, StatementType.BeginTransaction)));
            script.Changes.Add(new ScriptChange(new ScriptStatement(commitNonTerminal, StatementType.CommitTransaction)));

            // DependencyOrder holds positions into Changes, so each one is raised by one to follow
            // the shift. Then BEGIN's position 0 goes first and COMMIT's last position goes last.
            // For example, 3 changes ordered [2, 0, 1] become 5 changes ordered [0, 3, 1, 2, 4].
            for (int i = 0; i < script.DependencyOrder.Count; i++) {
                script.DependencyOrder[i] += 1;
            }
            script.DependencyOrder.Insert(0, 0);
            script.DependencyOrder.Add(script.Changes.Count - 1);
        }
    }
}
