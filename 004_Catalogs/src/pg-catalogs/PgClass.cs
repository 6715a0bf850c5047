using System;
using Catalogs;
using Newtonsoft.Json;

namespace Catalogs
{
    /// <summary>
    /// Catalog tracking tables and views within a database.
    /// </summary>
    public struct PgClass
    {

        /// <summary>
        /// Value of <see cref="PgClass.RelPersistence"/> indicating that a table is temporary.
        /// </summary>
        public const string Temporary = "t";

        /// <summary>
        /// Value of <see cref="PgClass.RelPersistence"/> indicating that a table is unlogged.
        /// </summary>
        public const string Unlogged = "u";

        /// <summary>
        ///  Row identifier (hidden attribute; must be explicitly selected)
        /// </summary>
        public Oid Oid { get; set; }

        /// <summary>
        /// Name of the table, index, view, etc.
        /// </summary>
        public string RelName { get; set; }

        /// <summary>
        /// The oid of the namespace that contains this relation.
        /// </summary>
        public Oid RelNamespace { get; set; }

        /// <summary>
        /// The OID of the data type that corresponds to this table's row type, if any (zero for indexes, which have no pg_type entry)
        /// </summary>
        public Oid RelType { get; set; }

        /// <summary>
        /// For a typed table, the OID of the underlying composite type; zero for all other relations
        /// </summary>
        public Oid RelOfType { get; set; }

        /// <summary>
        /// Owner of the relation
        /// </summary>
        public Oid RelOwner { get; set; }

        /// <summary>
        /// If this is an index, the access method used (B-tree, hash, etc.)
        /// </summary>
        public Oid RelAm { get; set; }

        /// <summary>
        /// The tablespace in which this relation is stored. If zero, the database's default tablespace is implied. (Not meaningful if the relation has no on-disk file.)
        /// </summary>
        public Oid RelTablespace { get; set; }

        /// <summary>
        /// p = permanent table, u = unlogged table, t = temporary table
        /// </summary>
        public string RelPersistence { get; set; }

        /// <summary>
        /// r = ordinary table, i = index, S = sequence, t = TOAST table, v = view, m = materialized view, c = composite type, f = foreign table, p = partitioned table, I = partitioned index
        /// </summary>
        public string RelKind { get; set; }

        /// <summary>
        /// True if the relation has (or once had) OID column
        /// if this is set, we know that there are oid columns. But if this is not set, we have to check for system table or possibly removedoids
        /// </summary>
        public bool RelHasOids { get; set; }

        /// <summary>
        /// State of row level security for the relation; see Section 5.9 for details
        /// </summary>
        public bool RelRowSecurity { get; set; }

        /// <summary>
        /// State of forced row level security for the relation; see Section 5.9 for details
        /// </summary>
        public bool RelForceRowSecurity { get; set; }

        /// <summary>
        /// True if relation is populated (most relations are)
        /// </summary>
        public bool RelIsPopulated { get; set; }

        /// <summary>
        /// Replica identification: d = default (primary key, if any), n = nothing, f = all columns, i = index with indisreplident set, or default
        /// </summary>
        public string RelReplident { get; set; }

        /// <summary>
        /// Access privileges; see Section 5.8 for details
        /// </summary>
        public string RelAcl { get; set; }

        /// <summary>
        /// Access-method-specific options, as “keyword=value” strings
        /// </summary>
        public string[] RelOptions { get; set; }
        
        /// <summary>
        /// Comment attached to this <see cref="PgClass"/>, as set by <c>COMMENT ON</c>.
        /// </summary>
        public string? Comment { get; set; }

        /// <summary>
        /// The SQL definition of this view.
        /// </summary>
        public string? ViewDefinition { get; set; }



        /// <summary>
        /// Casts the first character of RelKind. For example, "v" gives (RelationKind)118. A null
        /// RelKind throws NullReferenceException, and an empty one throws IndexOutOfRangeException.
        /// It is JsonIgnore because it is recomputed from RelKind.
        /// </summary>
        [NotASystemField]
        [JsonIgnore]
        public RelationKind RelationKind => (RelationKind)this.RelKind[0];

    }

    /// <summary>
    /// Marker attribute with no data. Here it tags RelationKind, which is computed from RelKind
    /// rather than stored as a catalog column.
    /// </summary>
    public class NotASystemFieldAttribute : Attribute
    {
    }
}
