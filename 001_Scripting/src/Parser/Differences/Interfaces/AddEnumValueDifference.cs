/*
 * Holds one enum value to add, with the target object's name inherited from DatabaseObjectName.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class AddEnumValueDifference : DatabaseObjectName
    {
        public string EnumValueToAdd { get; set; }

        public AddEnumValueDifference()
        {
        }
    }
}
