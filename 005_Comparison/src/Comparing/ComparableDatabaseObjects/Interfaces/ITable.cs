/*
 * Table contract that adds owner, two row level security flags, trigger and rule lists, and
 * replica identity settings to the base ITable and IRelation contracts.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace Comparing.ComparableDatabaseObjects.Interfaces;

public interface ITable:DatabaseObjects.ITable, IRelation
{ 
    string Owner { get; }
    bool RowLevelSecurityEnabled { get; }
    bool RowLevelSecurityForced { get; }
    List<ITableTrigger> Triggers { get; }
    List<IRuleName> Rules { get; }
    ReplicaIdentityType ReplicaIdentity { get; }
    string ReplicaIdentityIndex { get; }
}
