/*
 * Mutable implementation of ITableTrigger in which every property is a public auto-property with
 * no checks, so each holds whatever a caller assigns.
 */
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Interfaces;

public class TableTrigger : ITableTrigger
{
    public bool Enabled { get; set; }
    public bool Replica { get; set; }
    public bool Always { get; set; }
    public bool Origin { get; set; }
    public string Name { get; set; }
    public string SchemaName { get; set; }
    public string Comment { get; set; }
    public uint Oid { get; set; }
}
