/*
 * Mutable record of one column. AttRelId and AttNum identify it within its relation, and the other
 * properties carry its type, storage, flags, collation, ACL, options and comment.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct PgAttribute
    {
        public Oid AttRelId { get; set; }
        public string AttName { get; set; }
        public Oid AttTypId { get; set; }
        public int AttStatTarget { get; set; }
        public short AttNum { get; set; }
        public int AttNDims { get; set; }
        public int AttTypMod { get; set; }
        public string AttStorage { get; set; }
        public bool AttNotNull { get; set; }
        public bool AttHasDef { get; set; }
        public bool AttIsDropped { get; set; }
        /// <summary>
        /// A single char, unlike AttStorage, which is kept as a string.
        /// </summary>
        public char AttIdentity { get; set; }
        public Oid AttCollation { get; set; }
        /// <summary>
        /// ACL for the column if any
        /// </summary>
        public string AttAcl { get; set; }
        /// <summary>
        /// An array, so a null value and an empty array are separate states.
        /// </summary>
        public string[] AttOptions { get; set; }
        public string Comment { get; set; }
    }
}
