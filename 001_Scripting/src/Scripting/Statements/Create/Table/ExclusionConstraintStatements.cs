/*
 * Scripts adding and dropping an exclusion constraint through ALTER TABLE, using an index object
 * as the source. Both statements share the table and constraint-name clauses, and only the add
 * form includes the constraint body. The table clause joins the schema and table names into one
 * identifier.
 */
using Scripting.ParseTree;
using Scripting.Statements.Clauses;
using DatabaseObjects;

namespace Scripting.Statements.Create.Table {
    public class AddExclusionConstraintStatement : Statement<IIndex>
    {

        public AddExclusionConstraintStatement() : base(
            new KeywordBuilder<IIndex>(KeyWords.ALTER),
            new KeywordBuilder<IIndex>(KeyWords.TABLE),
            new ExclusionConstraintTableClause(),
            new KeywordBuilder<IIndex>(KeyWords.ADD),
            new KeywordBuilder<IIndex>(KeyWords.CONSTRAINT),
            new ExclusionConstraintNameClause(),
            new ExclusionConstraintBodyClause(),
            new StatementTerminatorBuilder<IIndex>()
        ) {
        }
    }

    public class DropExclusionConstraintStatement : Statement<IIndex>
    {

        public DropExclusionConstraintStatement() : base(
            new KeywordBuilder<IIndex>(KeyWords.ALTER),
            new KeywordBuilder<IIndex>(KeyWords.TABLE),
            new ExclusionConstraintTableClause(),
            new KeywordBuilder<IIndex>(KeyWords.DROP),
            new KeywordBuilder<IIndex>(KeyWords.CONSTRAINT),
            new ExclusionConstraintNameClause(),
            new StatementTerminatorBuilder<IIndex>()
        ) {
        }
    }

    public class ExclusionConstraintTableClause : ClauseBuilder<IIndex> {

        public ExclusionConstraintTableClause() : base(NonTerminalType.INDEX_ON_TABLE) {
        }

        protected override Node BuildClause(IIndex index) {
            // Returns a new identifier node instead of ClauseTypeNode. NameUtils.GetName formats
            // the schema and the table separately, and the results are joined with a dot, for
            // example schema s and table t give s.t.
            return NodeFactory.CreateIdentifierNode($"{NameUtils.GetName(index.SchemaName)}.{NameUtils.GetName(index.TableName)}");
        }
    }

    public class ExclusionConstraintNameClause : ClauseBuilder<IIndex> {
        public ExclusionConstraintNameClause() : base(NonTerminalType.INDEX_NAME) {
        }

        protected override Node BuildClause(IIndex index) {
            // The index's Name serves as the constraint name in both the ADD and the DROP
            // statement.
            return NodeFactory.CreateIdentifierNode(NameUtils.GetName(index.Name));
        }
    }
}
