/*
 * Model of a row-level security policy: its table, target roles, command, permissive flag, and
 * USING and WITH CHECK expressions.
 */
using System.Collections.Generic;

namespace DatabaseObjects.Postgres
{
    public class Policy : DatabaseObjectName, IPolicy
    {
        public bool Permissive { get; set; }
        public CommandType ForCommand { get; set; }
        public string Using { get; set; }
        public string Check { get; set; }
        public ITableName Table { get; set; }
        public List<IRoleName> ToRoles { get; set; }
    }
}
