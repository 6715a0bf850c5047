/*
 * Pairs a setting name with its value, both kept as strings whatever the setting's type.
 */
namespace Catalogs
{
    public struct PgSetting
    {
        public string Name { get; set; }
        public string Setting { get; set; }
    }
}
