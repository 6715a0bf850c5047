/*
 * One view dependency: the view's name and schema, another object's name, schema and kind as
 * strings, and an Oid.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct ViewDependency
    {
        public Oid Oid { get; set; }
        public string viewnspname { get; set; }
        public string viewname { get; set; }
        public string depname { get; set; }
        public string depnspname { get; set; }
        public string depkind { get; set; }
    }
}
