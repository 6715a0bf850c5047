/*
 * Pairs the existing enum to drop with the replacement enum to create.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class DropAndRecreateEnum
    {
        public IEnum EnumToDrop { get; set; }

        public IEnum EnumToCreate { get; set; }

        public DropAndRecreateEnum()
        {
        }
    }
}
