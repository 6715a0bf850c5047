/*
 * Extension record with name, schema, default version, installed version and comment, all as
 * strings.
 */
using System.Data.Common;

namespace Catalogs
{
    public struct PgAvailableExtension
    {
        public string Name { get; set; }
        public string Schema { get; set; }
        public string Default_Version { get; set; }
        public string Installed_Version { get; set; }
        public string Comment { get; set; }
    }
}
