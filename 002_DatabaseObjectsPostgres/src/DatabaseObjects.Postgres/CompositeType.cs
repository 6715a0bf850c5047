/*
 * CompositeType holds a composite type's identity, comment, privileges and, through Relation, its
 * columns. CompositeTypeFactory builds one from a full PgCatalog: it resolves the schema and owner
 * names by oid, then turns the backing relation's attributes into columns with ColumnFactory.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class CompositeType
        : Relation,
        ICompositeType
    {
        public string Comment { get; set; }
        public List<ObjectAcl> Privileges { get; set; }
    }

   public class CompositeTypeFactory
   {
      public ICompositeType CreateCompositeType(Catalogs.PgCatalog pgCatalog, Catalogs.PgType pgType)
      {
         Catalogs.PgClass relation = pgCatalog.PgClasses[pgType.TypRelId];

         CompositeType compositeType = new()
         {
            Name = pgType.TypName,
            SchemaName = pgCatalog.PgNamespaces[pgType.TypNamespace].NspName,
            Owner = pgCatalog.PgRoles[pgType.TypOwner].RolName,
            Oid = pgType.Oid.Value,
         };

         compositeType.Comment = pgType.Comment ?? string.Empty;

         compositeType.Privileges = FactoryUtils.CreatePrivileges(pgType.TypAcl);

         // Dropped attributes are skipped, and the rest are ordered by attribute number.
         IOrderedEnumerable<Catalogs.PgAttribute> pgAttributes = pgCatalog.PgAttributes[relation.Oid].Where(a => !a.AttIsDropped).OrderBy(a => a.AttNum);

         compositeType.Columns = pgAttributes.Select(a => ColumnFactory.CreateColumn(new Column(), pgCatalog, relation, a)).ToList<IColumn>();

         return compositeType;
      }
   }
}
