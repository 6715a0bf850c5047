/*
 * Fills a Table's foreign keys, parent tables, primary key and storage parameters from the loaded
 * PgCatalog, finding rows by the table's Oid. The foreign key and primary key steps turn column
 * numbers into names through table.Columns by Position. Columns must therefore already be set and
 * hold every referenced attribute, or First throws. Option arrays of index and table relations are
 * split into name and value pairs the same way, and a missing array becomes an empty list.
 */
using DatabaseObjects.Postgres;
using System.Collections.Generic;
using System.Linq;

using Catalogs;
using DatabaseObjects;

namespace Scripting.ScriptableDatabaseObjects.Postgres
{
    public class TableFactory
    {
        private void SetForeignKeyConstraints(Table table, PgCatalog catalog, PgClass pgClass)
        {
            // A fresh list is assigned, holding one entry per pg_constraint row of type f on this
            // table.
            table.ForeignKeyConstraints = new List<IForeignKeyConstraint>();

            foreach (var referencing in catalog.PgConstraints.Where(p => p.Value.ConRelId == pgClass.Oid && p.Value.ConType == "f"))
            {
                // The referenced table's columns come from the catalog, not from table.Columns,
                // because they belong to another relation; its schema name comes from its
                // namespace row.
                var referencedTable = catalog.PgClasses[referencing.Value.ConFRelId];
                (string referencedTableName, string referencedTableSchema) = (referencedTable.RelName, catalog.PgNamespaces[referencedTable.RelNamespace].NspName);
				var referencedColumns = catalog.PgAttributes[referencedTable.Oid];

				// ConKey and ConFKey are parallel attribute-number arrays, so the Nth local column
				// pairs with the Nth referenced column. Match type f is full, p is partial and
				// anything else is simple.
				var foreignKeyConstraint = new ForeignKeyConstraint
				{
					Name = referencing.Value.ConName,
                    Deferrable = referencing.Value.ConDeferrable,
                    InitiallyDeferred = referencing.Value.ConDeferred,
					Columns = referencing.Value.ConKey.Select(c => new ColumnName 
                        {
                            Name = table.Columns.First(col => col.Position == c).Name
                        })
						.ToList<IColumnName>(),
					ReferencedColumns = referencing.Value.ConFKey.Select(c => new ColumnName 
                        {
                            Name = referencedColumns.First(col => col.AttNum == c).AttName
                        })
						.ToList<IColumnName>(),
					ReferencedTable = referencedTableName,
					ReferencedTableSchema = referencedTableSchema,
					MatchType = referencing.Value.ConFMatchType == "f" ? MatchType.Full :
					            referencing.Value.ConFMatchType == "p" ? MatchType.Partial :
					            MatchType.Simple,
                    OnDelete = GetAction(referencing.Value.ConFDelType),
                    OnUpdate = GetAction(referencing.Value.ConFUpdType)
				};

				table.ForeignKeyConstraints.Add(foreignKeyConstraint);
            }
        }

        /// <summary>
        /// Maps the catalog action letter; a (no action) and any unknown letter both give NoAction.
        /// </summary>
        private ReferencedColumnChangeActionType GetAction(string actionType)
        {
            switch (actionType)
            {
                case "r": return ReferencedColumnChangeActionType.Restrict;
                case "c": return ReferencedColumnChangeActionType.Cascade;
                case "n": return ReferencedColumnChangeActionType.SetNull;
                case "d": return ReferencedColumnChangeActionType.SetDefault;
                default: return ReferencedColumnChangeActionType.NoAction;
            }
        }

        private void SetParentTables(Table table, PgCatalog catalog, PgClass pgClass)
        {
            // Ordered by InhSeqNo so parents keep their declared order; each name is schema.table
            // with no quoting.
            var inherits = catalog.PgInheritances.Where(i => i.InhRelId == pgClass.Oid).OrderBy(i => i.InhSeqNo);
            table.ParentTables = inherits.Select(i => 
                                          {
                                              var parent = catalog.PgClasses[i.InhParent];
                                              return new DatabaseObjectName($"{catalog.PgNamespaces[parent.RelNamespace].NspName}.{parent.RelName}");
                                          })
                                         .ToList<IParentTableName>();
        }

        private void SetPrimaryKey(Table table, PgCatalog catalog, PgClass pgClass)
        {
            if (HasPrimaryKey(catalog, pgClass))
            {
                // HasPrimaryKey has just confirmed that a match exists, so FirstOrDefault here
                // does not fall back to the empty default.
                var constraint = catalog.PgConstraints.Where(p => p.Value.ConRelId == pgClass.Oid && p.Value.ConType == "p").FirstOrDefault().Value;
                var primaryKeyConstraint = new PrimaryKeyConstraint(constraint, catalog);
                primaryKeyConstraint.Columns = constraint.ConKey.Select(c => new ColumnName 
                {
                    Name = table.Columns.First(col => col.Position == c).Name
                })
                .ToList<IColumnName>();
                
                // ConIndId is the index backing the key. Its reloptions become the constraint's
                // storage parameters; for example, fillfactor=70 gives name fillfactor and value
                // 70.
                var primaryKeyIndex = catalog.PgClasses[constraint.ConIndId];
                primaryKeyConstraint.StorageParameters = primaryKeyIndex
                                                        .RelOptions?.Select(o =>
                                                        {
                                                            var parts = o.Split('=');
                                                            return new StorageParameter
                                                            {
                                                                Name = parts.First(),
                                                                Value = parts.Last()
                                                            };
                                                        }).ToList<IStorageParameter>();
                // A null option array leaves null above, and it is replaced here with an empty
                // list.
                primaryKeyConstraint.StorageParameters = primaryKeyConstraint.StorageParameters ?? new List<IStorageParameter>();
                table.PrimaryKeyConstraint = primaryKeyConstraint;
            }
        }

        /// <summary>
        /// Writes through the Relation base type's StorageParameters; a table without reloptions
        /// gets an empty list.
        /// </summary>
        private void SetStorageParameters(Table table, PgClass pgClass)
        {
            ((DatabaseObjects.Postgres.Relation)table).StorageParameters = pgClass
                .RelOptions?.Select(o =>
                {
                    var parts = o.Split('=');
                    return new StorageParameter
                    {
                        Name = parts.First(),
                        Value = parts.Last()
                    };
                }).ToList<IStorageParameter>();
            ((DatabaseObjects.Postgres.Relation)table).StorageParameters = ((DatabaseObjects.Postgres.Relation)table).StorageParameters ?? new List<IStorageParameter>();
        }

        private bool HasPrimaryKey(PgCatalog catalog, PgClass pgClass)
        {
            return catalog.PgConstraints.Any(p => p.Value.ConRelId == pgClass.Oid && p.Value.ConType == "p");
        }
    }
}
