/*
 * Member values are the catalog characters themselves, so a char cast yields each code.
 */
namespace Catalogs
{
    /// <summary>
    /// Values of pg_type.typtype.
    /// </summary>
    public enum TypeType
    {
        Base = 'b',
        Composite = 'c',
        Domain = 'd',
        Enum = 'e',
        Pseudo = 'p',
        Range = 'r',
        Multirange = 'm'
    }
}
