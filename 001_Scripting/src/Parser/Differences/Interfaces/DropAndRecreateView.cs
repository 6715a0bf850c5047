/*
 * Pairs the existing view to drop with the replacement view to create.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class DropAndRecreateView
    {
        public IView ViewToDrop { get; set; }

        public IView ViewToCreate { get; set; }

        public DropAndRecreateView()
        {
        }
    }
}
