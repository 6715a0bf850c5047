/*
 * Lets an Oid pass through string form. A string converts to an Oid, and an Oid converts to its
 * decimal text with the invariant culture. Every other source or target type falls back to the
 * base converter. The culture argument is ignored, so output never varies by locale.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Catalogs
{
    /// <summary>
    /// Converts <see cref="Oid"/> to and from its decimal string, so that Newtonsoft.Json
    /// can write and read dictionaries keyed by <see cref="Oid"/>.
    /// </summary>
    public class OidConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string s)
            {
                // NumberStyles.None allows digits only after trimming, so " 42 " gives Oid 42.
                // Empty input, "-1", "+5" and "4,2" throw FormatException, and values above
                // uint.MaxValue throw OverflowException.
                return new Oid(uint.Parse(s.Trim(), NumberStyles.None, CultureInfo.InvariantCulture));
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Oid oid)
            {
                return oid.Value.ToString(CultureInfo.InvariantCulture);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
