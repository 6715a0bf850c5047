/*
 * Builds a ForeignServer model from a PgForeignServer row, rendering its option list as text and
 * parsing its ACL through FactoryUtils.CreatePrivileges.
 */
using Catalogs;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    public class ForeignServer : DatabaseObjectName, IForeignServer
    {
        public string Owner { get; set; }
        public string ForeignDataWrapper { get; set; }
        public string ServerType { get; set; }
        public string ServerVersion { get; set; }
        public string ServerOptions { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
    }
    public static class ForeignServerFactory
    {
        public static IForeignServer Create(PgForeignServer server)
        {
            // Each key=value option is split at the first = only, so a value may itself contain =,
            // and is rendered as key 'value'; e.g. host=db1 and port=5432 join to host 'db1', port
            // '5432'. Null options give an empty string.
            var serverOptions = server.SrvOptions?.Select(s =>
            {
                var split = s.Split(new[] { '=' }, 2);
                return split[0] + " '" + split[1] + "'";
            }) ?? new string[0];

            return new ForeignServer
            {
                Owner = server.SrvOwner,
                Name = server.SrvName,
                Oid = server.Oid.Value,
                ForeignDataWrapper = server.SrvFdw,
                ServerType = server.SrvType,
                ServerVersion = server.SrvVersion,
                ServerOptions = string.Join(", ", serverOptions),
                Privileges = FactoryUtils.CreatePrivileges(server.SrvAcl)
            };
        }
    }
}
