/*
 * Holds the cluster-level model: the constructor keeps a catalog reference, and name, oid, schema
 * and comment are plain settable properties that callers fill in.
 */
using System.Collections.Generic;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class Cluster : ICluster, INameable
    {
        private PgCatalog m_PgCatalog;
        public Cluster(PgCatalog PgCatalog)
        {
            m_PgCatalog = PgCatalog;
        }

        /// <summary>
        /// Roles and TableSpaces can only be assigned from inside this class; outside code reads
        /// them but cannot replace the lists.
        /// </summary>
        public IList<IRole> Roles {get; private set;}
        public IList<ITableSpace> TableSpaces {get; private set;}
        public uint Oid { get; set; }
        public string Name { get; set; }

        public string SchemaName { get; set; }

        public string Comment { get; set; }
    }
}
