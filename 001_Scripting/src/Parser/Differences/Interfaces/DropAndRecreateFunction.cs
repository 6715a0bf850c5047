/*
 * Pairs the existing function to drop with the replacement function to create.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class DropAndRecreateFunction
    {
        public IFunction FunctionToDrop { get; set; }

        public IFunction FunctionToCreate { get; set; }

        public DropAndRecreateFunction()
        {
        }
    }
}
