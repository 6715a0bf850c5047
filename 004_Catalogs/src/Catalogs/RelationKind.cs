/*
 * Each member's value is its catalog character, so casting a member to char gives the code. Case
 * matters, as Index is 'i' and PartitionedIndex is 'I'.
 */
namespace Catalogs
{
    /// <summary>
    /// Values of pg_class.relkind.
    /// </summary>
    public enum RelationKind
    {
        OrdinaryTable = 'r',
        Index = 'i',
        Sequence = 'S',
        ToastTable = 't',
        View = 'v',
        MaterializedView = 'm',
        CompositeType = 'c',
        ForeignTable = 'f',
        PartitionedTable = 'p',
        PartitionedIndex = 'I'
    }
}
