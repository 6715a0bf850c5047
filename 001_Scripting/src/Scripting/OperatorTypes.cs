/*
 * Declares operator kinds as static instances with an integer value and display name; NONE holds 0
 * and EQUALS holds 1.
 */
using Utils;

namespace Scripting
{
    public class OperatorTypes : Enumeration<OperatorTypes>
    {
        protected OperatorTypes(int value, string displayName)
           : base(value, displayName)
        {
        }

        public static readonly OperatorTypes NONE = new OperatorTypes(0, "NONE");
        public static readonly OperatorTypes EQUALS = new OperatorTypes(1, "EQUALS");
    }
}
