/*
 * Defines the CREATE PUBLICATION statement as an ordered list of clause builders: the header, the
 * name, the table selection, the publish parameters and the terminator.
 */
using DatabaseObjects;

using Scripting.Statements.Clauses;

namespace Scripting.Statements.Create.Table
{
    public class CreatePublicationStatement : Statement<IPublication>
    {
        public CreatePublicationStatement(params ClauseBuilder<IPublication>[] clauseBuilders) : base(clauseBuilders)
        {
        }

        /// <summary>
        /// FOR ALL TABLES is gated on AllTables, and PublicationTablesClause writes nothing when
        /// AllTables is set, so the two table forms never appear together.
        /// </summary>
        public CreatePublicationStatement() : this(new ClauseBuilder<IPublication>[]
        {
              new KeywordBuilder<IPublication>(KeyWords.CREATE),
            new KeywordBuilder<IPublication>(KeyWords.PUBLICATION),
            new NameableIdentifierBuilder<IPublication>(),
            new KeywordBuilder<IPublication>(KeyWords.FOR_ALL_TABLES, p => p.AllTables),
            new PublicationTablesClause(),
            new PublicationParametersClause(),
            new StatementTerminatorBuilder<IPublication>()

        })
        {
        }

    }
}
