/*
 * Builds an ITable model of one PostgreSQL relation from a PgCatalog snapshot and the relation's
 * PgClass row, resolving type, owner, schema, tablespace and index names through the catalog's
 * lookup collections. CreateTable fills simple properties first, then columns, then every part
 * that names columns by attribute number: partition keys, the primary key, unique and foreign
 * keys. Those parts find columns through a position lookup built from table.Columns, so the
 * columns must be set before them. Column positions are adjusted for dropped columns only at the
 * end, once no lookup by position is left.
 */
using DatabaseObjects;
using Utils;
using Catalogs;
using System.Collections.Generic;
using Snapshotting;
using System.Linq;
namespace DatabaseObjects.Postgres
{
    public class TableFactory
    {
        /// <summary>
        /// Returns a fully populated Table; the order of the Set calls below matters because later
        /// steps read table.Columns and their positions.
        /// </summary>
        public ITable CreateTable(PgCatalog catalog, PgClass pgClass)
        {
            var table = new Table();
            table.Name = pgClass.RelName;
            table.Oid = pgClass.Oid.Value;
            // PostgreSQL marks permanent relations with "p" (unlogged ones use "u", temporary ones
            // "t"), so only "p" yields Logged = true.
            table.Logged = pgClass.RelPersistence == "p";
            table.WithOids = pgClass.RelHasOids;
            table.RowLevelSecurityEnabled = pgClass.RelRowSecurity;
            table.RowLevelSecurityForced = pgClass.RelForceRowSecurity;
            // A null comment becomes an empty string, so the property is never null.
            table.Comment = pgClass.Comment ?? string.Empty;
            table.Privileges = FactoryUtils.CreatePrivileges(pgClass.RelAcl);
            table.ReplicaIdentity = GetReplicaIdentity(pgClass);
            SetStorageParameters(table, pgClass);

            // An OfType of Oid.Zero means the table was not created from a composite type, giving
            // an empty string instead of a type lookup.
            table.OfType = pgClass.RelOfType == Oid.Zero ? string.Empty : catalog.PgTypes[pgClass.RelOfType].TypName;
            table.Owner = catalog.PgRoles[pgClass.RelOwner].RolName;
            table.SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName;
            table.ClusteredOnIndex = GetClusteredOnIndex(catalog, pgClass);
            SetParentTables(table, catalog, pgClass);
            // Must run before the partition, key and constraint steps, which build their position
            // lookups from table.Columns.
            SetColumns(table, catalog, pgClass);
            SetPartitionedTableOptions(table, catalog, pgClass);
            SetPrimaryKey(table, catalog, pgClass);
            SetCheckConstraints(table, catalog, pgClass);
            SetUniqueConstraints(table, catalog, pgClass);
            SetForeignKeyConstraints(table, catalog, pgClass);
            // Runs last: it shifts column positions, and the steps above look up columns by
            // unshifted positions equal to attribute numbers.
            AlterColumnPositionsForComparison(catalog, pgClass, table);
            return table;
        }

        /// <summary>
        /// Finds the table's index flagged as clustered and returns that index's relation name, or
        /// an empty string when the table has no indexes or none is clustered.
        /// </summary>
        private string GetClusteredOnIndex(PgCatalog catalog, PgClass pgClass)
        {
            if (
                catalog.PgIndexesByTable.TryGetValue(pgClass.Oid,
                                                          out List<PgIndex> tableIndexes))
            {
                // If several indexes were flagged, the first in list order wins.
                var clusteredIndex = tableIndexes
                            .FirstOrDefault(i => i.IndIsClustered);

                if (clusteredIndex != null)
                {
                    return catalog.PgClasses[clusteredIndex.IndexRelId].RelName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps PostgreSQL's one-letter replica identity code to the enum; any unrecognised code
        /// falls through to Default together with "d".
        /// </summary>
        private ReplicaIdentityType GetReplicaIdentity(PgClass pgClass)
        {
            switch (pgClass.RelReplident)
            {
                case "i":
                    return ReplicaIdentityType.UsingIndex;
                case "f":
                    return ReplicaIdentityType.Full;
                case "n":
                    return ReplicaIdentityType.Nothing;
                default:
                case "d":
                    return ReplicaIdentityType.Default;
            }
        }

        /// <summary>
        /// Scans every constraint in the catalog for check constraints ("c") on this relation; the
        /// list is always assigned, so a table without checks gets an empty list rather than null.
        /// </summary>
        private void SetCheckConstraints(ITable table, PgCatalog catalog, PgClass pgClass)
        {
            table.CheckConstraints = new List<ICheckConstraint>();
            foreach (KeyValuePair<Oid, PgConstraint> check in catalog.PgConstraints.Where(p => p.Value.ConRelId == pgClass.Oid && p.Value.ConType == "c"))
            {
                table.CheckConstraints.Add(new CheckConstraint(check.Value));
            }
        }
        /// <summary>
        /// Sets the table's columns from its live attributes in attribute-number order; a relation
        /// with no attribute entry gets an empty column list.
        /// </summary>
        private void SetColumns(ITable table, PgCatalog catalog, PgClass pgClass)
        {

            List<PgAttribute> pgAttributes = null;
            if (catalog.PgAttributes.
                TryGetValue(pgClass.Oid, out pgAttributes))
            {
                // Dropped attributes stay in the catalog with their attribute numbers, so they are
                // filtered out here and only accounted for later when positions are shifted.
                pgAttributes = pgAttributes
                                .Where(a => !a.AttIsDropped)
                                .OrderBy(a => a.AttNum)
                                .ToList();
            }
            else
            {
                pgAttributes = new List<PgAttribute>();
            }
            table.Columns = pgAttributes
                       .Select(a => ColumnFactory
                                          .CreateColumn(new Column(),
                                                             catalog,
                                                             pgClass,
                                                             a))
                       .ToList<IColumn>();

        }

        /// <summary>
        /// Assigns partition options to every table; a table absent from PgPartitionedTables keeps
        /// an empty column list and the default PartitionedBy value.
        /// </summary>
        private void SetPartitionedTableOptions(ITable table, PgCatalog catalog, PgClass pgClass)
        {
            var partitionedTableOptions = new PartitionedTableOptions()
            {

                ColumnNames = new List<IColumnName>(),
            };

            if (catalog.PgPartitionedTables.
                ContainsKey(pgClass.Oid))
            {
                var partitionedTable = catalog.PgPartitionedTables[pgClass.Oid];
                // Only the hash, list and range codes are mapped; any other character leaves
                // PartitionedBy at its default.
                switch (partitionedTable.PartStrat)
                {
                    case 'h':
                        partitionedTableOptions.PartitionedBy = PartitionedBy.Hash;
                        break;
                    case 'l':
                        partitionedTableOptions.PartitionedBy = PartitionedBy.List;
                        break;
                    case 'r':
                        partitionedTableOptions.PartitionedBy = PartitionedBy.Range;
                        break;

                }

                // PartAttrs holds attribute numbers, which at this point match the column
                // positions used as keys in the lookup.
                Dictionary<int, IColumn> columnByPosition = BuildColumnPositionLookup(table);
                // A zero entry in PostgreSQL's partattrs marks an expression rather than a plain
                // column, so it has no name and is skipped; for example PartAttrs [2, 0] yields
                // one name, taken from the column at position 2.
                partitionedTableOptions.ColumnNames = partitionedTable.PartAttrs
                                                                      .Where(a => a != 0)
                                                                      .Select(a => new ColumnName()
                                                                      {
                                                                          Name = columnByPosition[a].Name
                                                                      }).ToList<IColumnName>();
            }
            table.PartitionedTableOptions = partitionedTableOptions;
        }

        /// <summary>
        /// Builds one ForeignKeyConstraint per "f" constraint on this table, mapping local key
        /// columns by position and referenced columns by attribute number in the referenced table.
        /// </summary>
        private void SetForeignKeyConstraints(ITable table, PgCatalog catalog, PgClass pgClass)
        {
            table.ForeignKeyConstraints = new List<IForeignKeyConstraint>();
            List<KeyValuePair<Oid, PgConstraint>> pgForeignKeys = catalog
                                                                    .PgConstraints
                                                                    .Where(p => p.Value.ConRelId == pgClass.Oid && p.Value.ConType == "f")
                                                                    .ToList();

            // Returns before building any lookup when there are no foreign keys;
            // ForeignKeyConstraints is still an empty list.
            if (pgForeignKeys.Count == 0)
            {
                return;
            }

            Dictionary<int, IColumn> columnByPosition = BuildColumnPositionLookup(table);
            // Caches attribute lookups per referenced table so several foreign keys pointing at
            // the same table build the lookup only once.
            Dictionary<Oid, Dictionary<int, PgAttribute>> referencedColumnsByTableOid = new Dictionary<Oid, Dictionary<int, PgAttribute>>();

            foreach (KeyValuePair<Oid, PgConstraint> foreignKey in pgForeignKeys)
            {
                PgClass referencedTable = catalog.PgClasses[foreignKey.Value.ConFRelId];
                string referencedTableName = referencedTable.RelName;
                string referencedTableSchemaName = catalog.PgNamespaces[referencedTable.RelNamespace].NspName;

                if (!referencedColumnsByTableOid.TryGetValue(referencedTable.Oid, 
                                                            out Dictionary<int, PgAttribute>? referencedColumnsByAttNum))
                {
                    referencedColumnsByAttNum = new Dictionary<int, PgAttribute>();

                    // Dropped attributes are not filtered here; ConFKey only needs its attribute
                    // numbers resolved, and when an attribute number repeats, the first attribute
                    // seen keeps it.
                    foreach (PgAttribute attribute in catalog.PgAttributes[referencedTable.Oid])
                    {
                        if (!referencedColumnsByAttNum.ContainsKey(attribute.AttNum))
                        {
                            referencedColumnsByAttNum.Add(attribute.AttNum, attribute);
                        }
                    }

                    referencedColumnsByTableOid[referencedTable.Oid] = referencedColumnsByAttNum;
                }


                var foreignKeyConstraint = new ForeignKeyConstraint()
                {
                    Name = foreignKey.Value.ConName,
                    Oid = foreignKey.Value.Oid.Value,
                    Deferrable = foreignKey.Value.ConDeferrable,
                    InitiallyDeferred = foreignKey.Value.ConDeferred,
                    Columns = foreignKey.Value.ConKey.Select(c => new ColumnName()
                    {
                        Name = columnByPosition[c].Name
                    }).ToList<IColumnName>(),
                    ReferencedColumns = foreignKey.Value.ConFKey.Select(c => new ColumnName()
                    {
                        Name = referencedColumnsByAttNum[c].AttName
                    }).ToList<IColumnName>(),
                    ReferencedTable = referencedTableName,
                    ReferencedTableSchema = referencedTableSchemaName,
                    MatchType = foreignKey.Value.ConFMatchType == "f" ?
                                    MatchType.Full : foreignKey.Value.ConFMatchType == "p"
                                                                 ? MatchType.Partial
                                                                 : MatchType.Simple,
                    OnDelete = GetAction(foreignKey.Value.ConFDelType),
                    OnUpdate = GetAction(foreignKey.Value.ConFUpdType),
                };

                table.ForeignKeyConstraints.Add(foreignKeyConstraint);
            }
        }

        /// <summary>
        /// Translates a foreign key action code into the enum; an unrecognised code is treated like
        /// "a", NoAction.
        /// </summary>
        private ReferencedColumnChangeActionType GetAction(string actionType)
        {
            switch (actionType)
            {
                case "r":
                    return ReferencedColumnChangeActionType.Restrict;
                case "c":
                    return ReferencedColumnChangeActionType.Cascade;
                case "n":
                    return ReferencedColumnChangeActionType.SetNull;
                case "d":
                    return ReferencedColumnChangeActionType.SetDefault;
                default:
                case "a":
                    return ReferencedColumnChangeActionType.NoAction;
            }
        }
        /// <summary>
        /// Collects "u" constraints on this table, with their columns and the tablespace of the
        /// index that backs each constraint.
        /// </summary>
        private void SetUniqueConstraints(ITable table, PgCatalog catalog, PgClass pgClass)
        {
            table.UniqueConstraints = new List<IUniqueConstraint>();
            List<KeyValuePair<Oid, PgConstraint>> pgUniqueConstraints = catalog
                                                                    .PgConstraints
                                                                    .Where(p => p.Value.ConRelId == pgClass.Oid && p.Value.ConType == "u")
                                                                    .ToList();

            if (pgUniqueConstraints.Count == 0)
            {
                return;
            }

            Dictionary<int, IColumn> columnByPosition = BuildColumnPositionLookup(table);
            foreach (KeyValuePair<Oid, PgConstraint> pgUniqueConstraint in pgUniqueConstraints)
            {
                // ConIndId points at the index relation enforcing the constraint; its tablespace,
                // not the table's, is reported.
                PgClass index = catalog.PgClasses[pgUniqueConstraint.Value.ConIndId];
                table.UniqueConstraints.Add(new UniqueConstraint()
                {
                    Name = pgUniqueConstraint.Value.ConName,
                    Deferrable=pgUniqueConstraint.Value.ConDeferrable,
                    InitiallyDeferred = pgUniqueConstraint.Value.ConDeferred,
                    Columns = pgUniqueConstraint.Value.ConKey.Select(c => new ColumnName()
                    {
                        Name = columnByPosition[c].Name
                    }).ToList<IColumnName>(),

                    IndexTablespace = index.RelTablespace == Oid.Zero ?
                                            string.Empty :
                                            catalog.PgTablespaces[index.RelTablespace].SpcName

                });
            }

        }

        /// <summary>
        /// Lists the tables this one inherits from, ordered by InhSeqNo so parent order follows
        /// PostgreSQL's inheritance sequence numbers.
        /// </summary>
        private void SetParentTables(ITable table, PgCatalog catalog, PgClass pgClass)
        {
            var inheritances = catalog.PgInheritances
                                        .Where(i => i.InhRelId == pgClass.Oid)
                                        .OrderBy(i => i.InhSeqNo);

            table.ParentTables = inheritances.Select(i =>
                    {
                        PgClass parentTable = catalog.PgClasses[i.InhParent];
                        PgNamespace schema = catalog.PgNamespaces[parentTable.RelNamespace];

                        return new DatabaseObjectName()
                        {
                            SchemaName = schema.NspName,
                            Name = parentTable.RelName
                        };
                    }).ToList<IParentTableName>();
        }

        /// <summary>
        /// Sets PrimaryKeyConstraint only when a "p" constraint exists for this table; otherwise
        /// the property is left untouched.
        /// </summary>
        private void SetPrimaryKey(ITable table, PgCatalog catalog, PgClass pgClass)
        {
            if (HasPrimaryKey(catalog, pgClass))
            {
                // HasPrimaryKey has already confirmed a match, so FirstOrDefault returns a real
                // pair here rather than a default with a null Value.
                var pgPrimaryKey = catalog.PgConstraints.FirstOrDefault(p => p.Value.ConRelId == pgClass.Oid && p.Value.ConType == "p")
                                      .Value;
                var primaryKey = new PrimaryKeyConstraint()
                {
                    Name = pgPrimaryKey.ConName,
                    ConstraintName = pgPrimaryKey.ConName,
                    Deferrable = pgPrimaryKey.ConDeferrable,
                    InitiallyDeferred = pgPrimaryKey.ConDeferred,
                };

                Dictionary<int, IColumn> columnByPosition = BuildColumnPositionLookup(table);
                primaryKey.Columns = pgPrimaryKey.ConKey.Select(c => new ColumnName()
                {
                    Name = columnByPosition[c].Name
                }).ToList<IColumnName>();

                // ConIndId names the primary key's index; its reloptions supply the constraint's
                // storage parameters.
                PgClass @class = catalog.PgClasses[pgPrimaryKey.ConIndId];

                primaryKey.StorageParameters = @class.RelOptions?.Select(o =>
                {
                    // Each option is a name=value string; for example "fillfactor=70" gives Name
                    // "fillfactor" and Value "70", while a string without "=" gives the same text
                    // for both.
                    string[] parts = o.Split(new char[] { '=' });

                    return new StorageParameter()
                    {
                        Name = parts.First(),
                        Value = parts.Last()
                    };

                }).ToList<IStorageParameter>();

                // A null RelOptions leaves the Select result null, so it is replaced with an empty
                // list.
                primaryKey.StorageParameters = primaryKey.StorageParameters ?? new List<IStorageParameter>();

                table.PrimaryKeyConstraint = primaryKey;
            }
        }

        /// <summary>
        /// Parses the table's own reloptions into storage parameters the same way as for the
        /// primary key index, falling back to an empty list when there are none.
        /// </summary>
        private void SetStorageParameters(ITable table, PgClass pgClass)
        {
            table.StorageParameters = (pgClass.RelOptions)?.Select(o =>
            {
                string[] parts = o.Split(new char[] { '=' });

                return new StorageParameter()
                {
                    Name = parts.First(),
                    Value = parts.Last()
                };

            }).ToList<IStorageParameter>();

            table.StorageParameters = table.StorageParameters ?? new List<IStorageParameter>();
        }

        private bool HasPrimaryKey(PgCatalog catalog, PgClass pgClass)
        {
            return catalog.PgConstraints.Any(p => p.Value.ConRelId == pgClass.Oid && p.Value.ConType == "p");
        }

        /// <summary>
        /// Maps position to column for resolving attribute numbers from constraints and partition
        /// keys; when two columns share a position, the first one in table.Columns is kept instead
        /// of Add throwing.
        /// </summary>
        private static Dictionary<int, IColumn> BuildColumnPositionLookup(ITable table)
        {
            // Capacity is preset to the column count, the largest number of entries the map can
            // hold.
            var columnByPosition = new Dictionary<int, IColumn>(table.Columns.Count);

            foreach (IColumn column in table.Columns)
            {
                if (!columnByPosition.ContainsKey(column.Position))
                {
                    columnByPosition.Add(column.Position, column);
                }
            }

            return columnByPosition;
        }

        /// <summary>
        /// Lowers each column's Position by the number of dropped attributes numbered below it, so
        /// positions run without gaps.
        /// </summary>
        private void AlterColumnPositionsForComparison(PgCatalog catalog, PgClass pgClass, ITable table)
        {
            if (catalog.PgAttributes.
                TryGetValue(pgClass.Oid, out List<PgAttribute> pgAttributes)) //This will be null for views etc.
            {
                //To make consistent comparisons we must change column positions for 
                //dropped columns.

                //To illustrate the problem think of a column that was added, and then
                //removed.   Its postion would be 3 in the database, but in source control
                //we'd have a table definition without a column in position 3.  When migrating
                //we don't attempt to add the column but the columns position doesn't change
                //so that comparisons between databases continue to be correct even if we have
                //dropped columns.

                //However when comparing a dropped column will spuriously fail to match columns
                //after it, so we make a hack here to reduce the column position by the number of 
                //dropped columns to the left of it.

                //These haven't been added to the table yet so the pgAttributes collection is
                //up to date.
                pgAttributes = pgAttributes.Where(a => a.AttIsDropped).ToList();
                // Without dropped attributes no position changes, so the loop is skipped entirely.
                if (pgAttributes.Count() > 0)
                {
                    foreach (IColumn column in table.Columns)
                    {
                        // Example: attributes 1, 2, 3 (dropped) and 4 give the column at position
                        // 4 a droppedBefore of 1, so its Position becomes 3, while columns 1 and 2
                        // are unchanged.
                        int droppedBefore = pgAttributes.Where(a => a.AttRelId == pgClass.Oid
                                                                    && a.AttIsDropped
                                                                    && a.AttNum < column.Position).Count();
                        // This changes Position on the column objects themselves, so any position
                        // lookup built after this point would no longer match attribute numbers.
                        column.Position -= droppedBefore;
                    }
                }

            }
        }
    }
}
