/*
 * Pairs the existing index to drop with the replacement index to create.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class DropAndRecreateIndex
    {
        public IIndex IndexToDrop { get; set; }

        public IIndex IndexToCreate { get; set; }

        public DropAndRecreateIndex()
        {
        }
    }
}
