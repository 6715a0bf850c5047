/*
 * Pairs the existing table to drop with the replacement table to create.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class DropAndRecreateTable
    {
        public ITable TableToDrop { get; set; }

        public ITable TableToCreate { get; set; }

        public DropAndRecreateTable()
        {
        }
    }
}
