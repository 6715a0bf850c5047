/*
 * Builds an IForeignTable by recasting Catalogs.V2 foreign-table rows into the ordinary-table row
 * types that TableMaker.CreateTable consumes, so columns and table properties come out of the same
 * path as regular tables. Inheritance, class and column rows are copied field by field into
 * PgInheritance, PgClassOrdinaryTable and PgOrdinaryTableAttribute. They are then passed with the
 * given check constraints to CreateTable. The result is wrapped with the table's privileges and a
 * name-only reference to its server.
 */
using Catalogs;
using Catalogs.V2;
using PgForeignTable = Catalogs.V2.PgForeignTable;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseObjects.Postgres
{
    public class ForeignTable: DatabaseObjectName, IForeignTable
    {
        public ITable Table { get; set; }
        public IForeignServerName ForeignServer { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
    }
    public static class ForeignTableFactory
    {
        /// <summary>
        /// The inheritance list is converted in full, while columns are looked up by the foreign
        /// table's FtRelId.
        /// </summary>
        public static IForeignTable Create(PgForeignTable pgForeignTable, IList<PgForeignTableInheritance> pgForeignTableInheritances, IDictionary<Oid, List<PgOrdinaryForeignTableAttribute>> pgOrdinaryForeignTableAttributes, IDictionary<Oid, IDictionary<Oid, PgConstraint>> pgCheckConstraints)
        {
            // Deferred projection: the conversion runs only when ToList is called in the
            // CreateTable call.
            var castedInheritances = pgForeignTableInheritances.Select(i => new PgInheritance
            {
                InhRelId = i.InhRelId,
                InhParent = i.InhParent,
                ParentName = i.ParentName,
                ParentSchemaName = i.ParentSchemaName,
                InhSeqNo = i.InhSeqNo
            });

            // FtRelId becomes the Oid of the ordinary-table row, matching the key used for the
            // column map below.
            var ordinaryTable = new PgClassOrdinaryTable
            {
                Oid = pgForeignTable.FtRelId,
                RelName = pgForeignTable.RelName,
                RelNamespace = pgForeignTable.RelNamespace,
                RelOfType = pgForeignTable.RelOfType,
                RelOwner = pgForeignTable.RelOwner,
                RelTablespace = pgForeignTable.RelTablespace,
                ClusteredOnIndex = pgForeignTable.ClusteredOnIndex,
                RelPersistence = pgForeignTable.RelPersistence,
                RelKind = pgForeignTable.RelKind,
                RelHasOids = pgForeignTable.RelHasOids,
                RelRowSecurity = pgForeignTable.RelRowSecurity,
                RelForceRowSecurity = pgForeignTable.RelForceRowSecurity,
                RelReplident = pgForeignTable.RelReplident,
                RelAcl = pgForeignTable.RelAcl,
                RelOptions = pgForeignTable.RelOptions,
                Comment = pgForeignTable.Comment,
                PrimaryKeyCols = pgForeignTable.PrimaryKeyCols,
                PrimaryKeyName = pgForeignTable.PrimaryKeyName,
                PrimaryKeyOptions = pgForeignTable.PrimaryKeyOptions,
                PrimaryKeyDeferred = pgForeignTable.PrimaryKeyDeferred,
                PrimaryKeyDeferrable = pgForeignTable.PrimaryKeyDeferrable,
                PartitioningColumns = pgForeignTable.PartitioningColumns,
                PartitionedBy = pgForeignTable.PartitionedBy
            };

            // A table with no column entry gets an empty list; the copied rows go into a new
            // single-entry map keyed by FtRelId, the same key the ordinary-table row carries.
            var ordinaryTableAttributes = pgOrdinaryForeignTableAttributes.ContainsKey(pgForeignTable.FtRelId) ?
                pgOrdinaryForeignTableAttributes[pgForeignTable.FtRelId] : new List<PgOrdinaryForeignTableAttribute>();
            var castedFtAttributes = new Dictionary<Oid, List<PgOrdinaryTableAttribute>>();
            castedFtAttributes[pgForeignTable.FtRelId] = ordinaryTableAttributes.Select(f => new PgOrdinaryTableAttribute
            {
                AttRelId = f.AttRelId,
                AttName = f.AttName,
                AttTypId = f.AttTypId,
                DataTypeName = f.DataTypeName,
                DataTypeSchema = f.DataTypeSchema,
                TypStorage = f.TypStorage,
                AttStatTarget = f.AttStatTarget,
                AttNum = f.AttNum,
                AttNDims = f.AttNDims,
                AttTypMod = f.AttTypMod,
                AttStorage = f.AttStorage,
                AttNotNull = f.AttNotNull,
                AttHasDef = f.AttHasDef,
                ColumnDefault = f.ColumnDefault,
                CollationName = f.CollationName,
                CollationSchema = f.CollationSchema,
                AttIsDropped = f.AttIsDropped,
                AttIdentity = f.AttIdentity,
                ConType = f.ConType,
                AttCollation = f.AttCollation,
                AttAcl = f.AttAcl,
                AttOptions = f.AttOptions,
                Comment = f.Comment
            }).ToList();

            // Oid, name and schema come from the foreign-table row, and the check constraint map
            // is passed on unchanged. The remaining dictionary arguments of CreateTable are passed
            // empty, so nothing is read from them. The server is a DatabaseObjectName holding only
            // FtServer, with an empty schema.
            return new ForeignTable
            {
                Oid = pgForeignTable.FtRelId.Value,
                Name = pgForeignTable.RelName,
                SchemaName = pgForeignTable.RelNamespace,
                Table = new TableMaker().CreateTable(castedInheritances.ToList(), castedFtAttributes, pgCheckConstraints, 
                    new Dictionary<Oid, IDictionary<Oid, PgConstraint>>(),
                    new Dictionary<Oid, IDictionary<Oid,PgConstraint>>(),
                    new Dictionary<Oid, List<PgFkReferencedColumn>>(),
                    new Dictionary<Oid, List<PgTablePartition>>(),
                    ordinaryTable),
                Privileges = FactoryUtils.CreatePrivileges(pgForeignTable.RelAcl),
                ForeignServer = new DatabaseObjectName { SchemaName = string.Empty, Name = pgForeignTable.FtServer }
            };
        }
    }
}
