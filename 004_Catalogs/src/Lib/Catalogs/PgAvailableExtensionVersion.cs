/*
 * Holds one row per available extension version, so one extension name can repeat across rows with
 * different Version values.
 */
namespace Catalogs
{
    public struct PgAvailableExtensionVersion
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public bool Installed { get; set; }
        public bool Superuser { get; set; }
        public bool Relocatable { get; set; }
        public string Schema { get; set; }
        public string[] Requires { get; set; }
        public string Comment { get; set; }
    }
}
