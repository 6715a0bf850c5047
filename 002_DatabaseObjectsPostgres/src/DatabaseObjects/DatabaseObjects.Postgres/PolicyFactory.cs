/*
 * Converts a policy catalog row into a Policy. It resolves the roles from a map keyed by policy
 * oid and translates the one-character command code into a CommandType.
 */
using Catalogs;
using Catalogs.V2;
using PgPolicy = Catalogs.V2.PgPolicy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    public static class PolicyFactory
    {
        public static IPolicy Create(PgPolicy pgPolicy, IDictionary<Oid, List<PgPolicyRole>> policyRoles)
        {
            // The table name reuses policyNamespace as its schema, the same value given to the
            // policy itself.
            Policy policy = new Policy
            {
                Oid = pgPolicy.Oid.Value,
                Name = pgPolicy.PolName,
                SchemaName = pgPolicy.policyNamespace,
                Table = new DatabaseObjectName 
                { 
                    SchemaName = pgPolicy.policyNamespace, 
                    Name = pgPolicy.policyTable 
                },
                Using = pgPolicy.PolQual,
                Check = pgPolicy.PolWithCheck,
                Permissive = pgPolicy.PolPermissive
            };

            // The indexer requires an entry for every policy: a policy oid missing from
            // policyRoles throws instead of producing an empty role list.
            policy.ToRoles = policyRoles[new Oid(policy.Oid)]
                .Select(r => new DatabaseObjectName(r.RoleName))
                .ToList<IRoleName>();

            policy.ForCommand = GetPolicyCommand(pgPolicy);

            return policy;
        }

        /// <summary>
        /// Maps the catalog command code, for example 'w' to UPDATE and '*' to ALL; any other
        /// character throws a plain Exception.
        /// </summary>
        private static CommandType GetPolicyCommand(PgPolicy pgPolicy)
        {
            switch (pgPolicy.PolCmd)
            {
                case '*':
                    return CommandType.ALL;
                case 'r':
                    return CommandType.SELECT;
                case 'a':
                    return CommandType.INSERT;
                case 'w':
                    return CommandType.UPDATE;
                case 'd':
                    return CommandType.DELETE;
                default:
                    throw new Exception();
            }
        }
    }
}
