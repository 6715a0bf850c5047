/*
 * Names one foreign key constraint to alter and flags whether its deferrable and
 * initially-deferred settings differ.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public class AlterFkDeferrabilityDifference : DatabaseObjectName
    {
        public IForeignKeyConstraint ConstraintToAlter { get; set; }
        public bool DeferrableDifferent { get; set; }
        public bool InitiallyDeferredDifferent { get; set; }
    }
}
