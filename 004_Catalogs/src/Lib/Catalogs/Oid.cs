/*
 * Wraps an unsigned 32-bit identifier in a value type so identifiers compare, hash and print by
 * their number alone. Equals, ==, != and GetHashCode all use Value, and ToString gives its decimal
 * digits.
 */
using System.ComponentModel;
using System.Data.Common;

namespace Catalogs
{
    [TypeConverter(typeof(OidConverter))]
    public struct Oid
    {
        /// <summary>
        /// Same as default(Oid), because an unset struct also has Value 0, so Zero == default(Oid)
        /// is true.
        /// </summary>
        public static readonly Oid Zero = new Oid { Value = 0 };

        public Oid(uint value)
        {
            Value = value;
        }

        public bool Equals(Oid other)
        {
            return Value == other.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public uint Value { get; set; }

        public override bool Equals(object other)
        {
            // Any argument that is not an Oid, null included, gives false.
            if(other is Oid)
            {
                return Value == ((Oid)other).Value;
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static bool operator ==(Oid x, Oid y)
        {
            return x.Value == y.Value;
        }

        public static bool operator !=(Oid x, Oid y)
        {
            return !(x == y);
        }
    }
}
