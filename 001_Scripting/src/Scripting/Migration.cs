/*
 * Stores the statement list passed to its constructor in a private field, without copying it.
 */
using System.Collections.Generic;

namespace Scripting
{
    class Migration
    {
        private readonly IList<Statement> m_Statements;
        public Migration(IList<Statement> statements)
        {
            m_Statements = statements;
        }
    }
}
