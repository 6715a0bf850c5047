/*
 * Builds a Table model for one ordinary or partitioned table from its catalog row and from lookup
 * dictionaries keyed by table Oid. CreateTable copies the scalar catalog fields, then runs the
 * setters in a fixed order. Columns must exist before the partitioning, primary key, unique and
 * foreign key steps, because those steps turn catalog attribute numbers into names by matching
 * Column.Position. Only after every constraint has been resolved are the positions renumbered
 * 1..n. From then on they no longer match catalog attribute numbers.
 */
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Catalogs.V2;

namespace DatabaseObjects.Postgres
{
  public class TableMaker
  {
    /// <summary>
    /// Most dictionaries may lack the table's Oid and then yield an empty list, but only
    /// pgTablePartitions may be null. A foreign key whose referenced table is missing from
    /// pgFkReferencedColumns throws KeyNotFoundException.
    /// </summary>
    public ITable CreateTable(IList<PgInheritance> pgInheritances
      , IDictionary<Oid, List<PgOrdinaryTableAttribute>> pgOrdinaryTableAttributes
      , IDictionary<Oid, IDictionary<Oid, PgConstraint>> pgCheckConstraints
      , IDictionary<Oid, IDictionary<Oid, PgConstraint>> pgUniqueConstraints
      , IDictionary<Oid, IDictionary<Oid, PgConstraint>> pgFkConstraints
      , IDictionary<Oid, List<PgFkReferencedColumn>> pgFkReferencedColumns
      , IDictionary<Oid, List<PgTablePartition>> pgTablePartitions
      , PgClassOrdinaryTable pgClassOrdinaryTable)
    {
      Table table = new Table();

      table.Name = pgClassOrdinaryTable.RelName;
      table.Oid = pgClassOrdinaryTable.Oid.Value;
      // Only "p" (permanent) counts as logged; any other value, including null, marks the table
      // unlogged.
      table.Logged = pgClassOrdinaryTable.RelPersistence == "p";
      table.WithOids = pgClassOrdinaryTable.RelHasOids;
      table.RowLevelSecurityEnabled = pgClassOrdinaryTable.RelRowSecurity;
      table.RowLevelSecurityForced = pgClassOrdinaryTable.RelForceRowSecurity;
      // Null comment, OfType, Tablespace and ClusteredOnIndex are turned into empty strings, so
      // these properties are never null after CreateTable.
      table.Comment = pgClassOrdinaryTable.Comment ?? string.Empty;
      table.Privileges = FactoryUtils.CreatePrivileges(pgClassOrdinaryTable.RelAcl);
      table.ReplicaIdentity = GetReplicaIdentity(pgClassOrdinaryTable.RelReplident);

      SetStorageParameters(table, pgClassOrdinaryTable.RelOptions);

      table.OfType = pgClassOrdinaryTable.RelOfType ?? string.Empty;
      table.Owner = pgClassOrdinaryTable.RelOwner;

      table.SchemaName = pgClassOrdinaryTable.RelNamespace;
      table.Tablespace = pgClassOrdinaryTable.RelTablespace ?? string.Empty;
      table.ClusteredOnIndex = pgClassOrdinaryTable.ClusteredOnIndex ?? string.Empty;

      // SetPartitions reads table.SchemaName and Name, which are assigned above. The
      // position-based lookups in the later steps need SetColumns to have run first.
      SetParentTables(table, pgInheritances, pgClassOrdinaryTable.Oid);
      SetColumns(table, pgOrdinaryTableAttributes, pgClassOrdinaryTable.Oid);
      SetPartitionedTableOptions(table, pgClassOrdinaryTable);
      SetPartitions(table, pgTablePartitions, pgClassOrdinaryTable.Oid);
      SetPrimaryKey(table, pgClassOrdinaryTable);
      SetCheckConstraints(table, pgCheckConstraints, pgClassOrdinaryTable.Oid);
      SetUniqueConstraints(table, pgUniqueConstraints, pgClassOrdinaryTable.Oid);
      SetForeignKeyConstraints(table, pgFkConstraints, pgFkReferencedColumns, pgOrdinaryTableAttributes, pgClassOrdinaryTable.Oid);

      // Must stay last, since every earlier lookup matches catalog attribute numbers against
      // Position.
      AlterColumnPositionsForComparison(table);

      return table;
    }

    /// <summary>
    /// Always assigns a non-null list. A null dictionary or a missing Oid leaves it empty. Each
    /// partition records this table's schema and name as its parent.
    /// </summary>
    private void SetPartitions(Table table, IDictionary<Oid, List<PgTablePartition>> pgTablePartitions, Oid oid)
    {
      table.Partitions = new List<IPartition>();

      if (pgTablePartitions != null && pgTablePartitions.ContainsKey(oid))
      {
        pgTablePartitions[oid].ForEach(t => table.Partitions.Add(new Partition
        {
          ParentTable = new DatabaseObjectName
          {
            SchemaName = table.SchemaName,
            Name = table.Name
          },
          PartitionExpression = t.Expression,
          Name = t.PartitionName,
          SchemaName = t.PartitionSchema
        }));
      }
    }

    /// <summary>
    /// Null or unrecognised codes fall back to Default, the same result as "d".
    /// </summary>
    private ReplicaIdentityType GetReplicaIdentity(string pgClassRelReplident)
    {
      switch (pgClassRelReplident)
      {
        case "d":
          return ReplicaIdentityType.Default;
        case "i":
          return ReplicaIdentityType.UsingIndex;
        case "f":
          return ReplicaIdentityType.Full;
        case "n":
          return ReplicaIdentityType.Nothing;
        default:
          return ReplicaIdentityType.Default;
      }
    }

    /// <summary>
    /// The inner dictionary is keyed by constraint Oid, and the constraints are added in its
    /// enumeration order. A missing table Oid gives an empty list, but a null dictionary would
    /// throw.
    /// </summary>
    private void SetCheckConstraints(ITable table, IDictionary<Oid, IDictionary<Oid, PgConstraint>> checkConstraints, Oid pgClassOid)
    {
      table.CheckConstraints = new List<ICheckConstraint>();

      if (checkConstraints.ContainsKey(pgClassOid))
      {
        foreach (var check in checkConstraints[pgClassOid])
        {
          table.CheckConstraints.Add(new CheckConstraint(check.Value));
        }
      }
    }

    /// <summary>
    /// TryGetValue sets the out variable to null on a miss, so the list has to be reallocated
    /// there. Column order follows the attribute list order.
    /// </summary>
    private void SetColumns(ITable table, IDictionary<Oid, List<PgOrdinaryTableAttribute>> pgOrdinaryAttributes, Oid pgClassOrdinaryTableOid)
    {
      List<PgOrdinaryTableAttribute> pgOrdinaryTableAttributes = new List<PgOrdinaryTableAttribute>();

      if(!pgOrdinaryAttributes.TryGetValue(pgClassOrdinaryTableOid, out pgOrdinaryTableAttributes))
      {
        pgOrdinaryTableAttributes = new List<PgOrdinaryTableAttribute>();
      }

      table.Columns = pgOrdinaryTableAttributes.Select(a => ColumnMaker.CreateColumn(new Column(), a)).ToList();
    }

    /// <summary>
    /// The options object is always assigned with a non-null ColumnNames list. An unknown strategy
    /// code leaves PartitionedBy at its default value.
    /// </summary>
    private void SetPartitionedTableOptions(ITable table, PgClassOrdinaryTable pgClassOrdinaryTable)
    {
       PartitionedTableOptions options = new PartitionedTableOptions
        {
          ColumnNames = new List<IColumnName>()
        };

      if (!string.IsNullOrWhiteSpace(pgClassOrdinaryTable.PartitionedBy))
      {
        switch (pgClassOrdinaryTable.PartitionedBy)
        {
          case "h":
            options.PartitionedBy = PartitionedBy.Hash;
            break;
          case "l":
            options.PartitionedBy = PartitionedBy.List;
            break;
          case "r":
            options.PartitionedBy = PartitionedBy.Range;
            break;
        }

        // Zero entries are skipped because they match no column position. For example, {2, 0}
        // yields one name, that of the column whose Position is 2. A nonzero number with no
        // matching column makes First throw InvalidOperationException.
        options.ColumnNames = pgClassOrdinaryTable.PartitioningColumns
        .Where(a => a != 0)
        .Select(a => new ColumnName
        {
          Name = table.Columns.First(col => col.Position == a).Name
        })
        .ToList<IColumnName>();
      }

      table.PartitionedTableOptions = options;
    }

    /// <summary>
    /// ConKey holds this table's attribute numbers and is resolved through Column.Position. ConFKey
    /// holds the referenced table's numbers and is resolved by AttNum in that table's attribute
    /// list.
    /// </summary>
    private void SetForeignKeyConstraints(ITable table
      , IDictionary<Oid, IDictionary<Oid, PgConstraint>> pgFkConstraints
      , IDictionary<Oid, List<PgFkReferencedColumn>> pgFkReferencedColumns
      , IDictionary<Oid, List<PgOrdinaryTableAttribute>> pgOrdinaryTableAttributes
      , Oid pgClassOid)
    {
      table.ForeignKeyConstraints = new List<IForeignKeyConstraint>();

      if (pgFkConstraints.ContainsKey(pgClassOid))
      {
        foreach (var fk in pgFkConstraints[pgClassOid])
        {
          // Uses the indexer, not TryGetValue, so a referenced table Oid missing from the
          // dictionary throws here.
          var referencedColumns = pgFkReferencedColumns[fk.Value.ConFRelId];

          var foreignKeyConstraint = new ForeignKeyConstraint
          {
            Name = fk.Value.ConName,
            Oid = fk.Value.Oid.Value,
            Deferrable = fk.Value.ConDeferrable,
            InitiallyDeferred = fk.Value.ConDeferred,
            Columns = fk.Value.ConKey.Select(c => new ColumnName
            {
              Name = table.Columns.First(col => col.Position == c).Name
            }).ToList<IColumnName>(),
            ReferencedColumns = fk.Value.ConFKey.Select(c => new ColumnName
            {
              Name = referencedColumns.First(col => col.AttNum == c).AttName
            }).ToList<IColumnName>(),
            ReferencedTable = fk.Value.ReferencedTableName,
            ReferencedTableSchema = fk.Value.ReferencedTableSchema
          };

          // Only "f" and "p" are recognised; any other code, including null, becomes Simple.
          if (fk.Value.ConFMatchType == "f")
            foreignKeyConstraint.MatchType = MatchType.Full;
          else if (fk.Value.ConFMatchType == "p")
            foreignKeyConstraint.MatchType = MatchType.Partial;
          else
            foreignKeyConstraint.MatchType = MatchType.Simple;

          foreignKeyConstraint.OnDelete = GetAction(fk.Value.ConFDelType);
          foreignKeyConstraint.OnUpdate = GetAction(fk.Value.ConFUpdType);

          table.ForeignKeyConstraints.Add(foreignKeyConstraint);
        }
      }
    }

    /// <summary>
    /// Shared by OnDelete and OnUpdate. Null or unrecognised codes map to NoAction, the same as
    /// "a".
    /// </summary>
    private ReferencedColumnChangeActionType GetAction(string actionType)
    {
      switch (actionType)
      {
        case "a":
          return ReferencedColumnChangeActionType.NoAction;
        case "r":
          return ReferencedColumnChangeActionType.Restrict;
        case "c":
          return ReferencedColumnChangeActionType.Cascade;
        case "n":
          return ReferencedColumnChangeActionType.SetNull;
        case "d":
          return ReferencedColumnChangeActionType.SetDefault;
        default:
          return ReferencedColumnChangeActionType.NoAction;
      }
    }

    /// <summary>
    /// Key columns are resolved through Column.Position, as for foreign keys. IndexTablespace is
    /// copied as is and may be null.
    /// </summary>
    private void SetUniqueConstraints(ITable table, IDictionary<Oid, IDictionary<Oid, PgConstraint>> uniqueConstraints, Oid pgClassOid)
    {
      table.UniqueConstraints = new List<IUniqueConstraint>();

      if (uniqueConstraints.ContainsKey(pgClassOid))
      {
        foreach (var unique in uniqueConstraints[pgClassOid])
        {
          table.UniqueConstraints.Add(new UniqueConstraint
          {
            Name = unique.Value.ConName,
            Deferrable = unique.Value.ConDeferrable,
            InitiallyDeferred = unique.Value.ConDeferred,
            Columns = unique.Value.ConKey.Select(c => new ColumnName
            {
              Name = table.Columns.First(col => col.Position == c).Name
            }).ToList<IColumnName>(),
            IndexTablespace = unique.Value.IndTablespace
          });
        }
      }
    }

    /// <summary>
    /// Keeps only the rows whose child is this table and orders them by InhSeqNo, so the parent
    /// list follows the declared inheritance order. With no matches the list is empty. The list
    /// argument must not be null.
    /// </summary>
    private void SetParentTables(ITable table, IList<PgInheritance> pgInheritances, Oid pgClassOid)
    {
      var pgInheritance = pgInheritances.Where(i => i.InhRelId == pgClassOid)
                                        .OrderBy(i => i.InhSeqNo);

      table.ParentTables = pgInheritance.Select(i => new DatabaseObjectName
      {
        SchemaName = i.ParentSchemaName,
        Name = i.ParentName
      }).ToList<IParentTableName>();
    }

    /// <summary>
    /// Runs only when a primary key name is present. Otherwise PrimaryKeyConstraint is not assigned
    /// here. Name and ConstraintName both receive the same value.
    /// </summary>
    private void SetPrimaryKey(ITable table, PgClassOrdinaryTable ordinaryTable)
    {
      if (!string.IsNullOrWhiteSpace(ordinaryTable.PrimaryKeyName))
      {
        table.PrimaryKeyConstraint = new PrimaryKeyConstraint
        {
          Name = ordinaryTable.PrimaryKeyName,
          ConstraintName = ordinaryTable.PrimaryKeyName,
          Deferrable = ordinaryTable.PrimaryKeyDeferrable,
          InitiallyDeferred = ordinaryTable.PrimaryKeyDeferred,
          Columns = ordinaryTable.PrimaryKeyCols.Select(c =>
          {
            // A negative attribute number denotes a system column and maps to "oid" only when
            // WithOids is set. Without that flag it falls through to the position lookup, which
            // finds no column and throws.
            if (c < 0 && table.WithOids)
              return new ColumnName
              {
                Name = "oid"
              };

            return new ColumnName
            {
              Name = table.Columns.First(col => col.Position == c).Name
            };
          }).ToList<IColumnName>(),
          StorageParameters = ordinaryTable.PrimaryKeyOptions?
            .Select(o =>
            {
              // For "fillfactor=70" this gives Name "fillfactor" and Value "70". An entry with no
              // '=' gets the whole string as both Name and Value.
              var kvp = o.Split('=');
              return new StorageParameter
              {
                Name = kvp.First(),
                Value = kvp.Last()
              };
            }).ToList<IStorageParameter>()
        };

        // A null PrimaryKeyOptions leaves the Select result null; this replaces it with an empty
        // list.
        table.PrimaryKeyConstraint.StorageParameters ??= new List<IStorageParameter>();
      }
    }

    /// <summary>
    /// Parses each option the same way as the primary key options do. A null RelOptions array ends
    /// as an empty list rather than null.
    /// </summary>
    private void SetStorageParameters(ITable table, string[] pgClassRelOptions)
    {
      table.StorageParameters = pgClassRelOptions?.Select(o =>
      {
        var kvp = o.Split('=');
        return new StorageParameter
        {
          Name = kvp.First(),
          Value = kvp.Last()
        };
      }).ToList<IStorageParameter>();

      table.StorageParameters ??= new List<IStorageParameter>();
    }

    /// <summary>
    /// Renumbers the columns in list order. For example, positions 1, 3, 4 become 1, 2, 3.
    /// </summary>
    private void AlterColumnPositionsForComparison(ITable table)
    {
      for (int i = 0; i < table.Columns.Count; i++)
      {
        table.Columns[i].Position = i + 1;
      }
    }
  }
}
