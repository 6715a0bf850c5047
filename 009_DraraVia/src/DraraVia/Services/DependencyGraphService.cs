/*
 * Finds, for one stored difference in a comparison, the objects it depends on and the objects that
 * depend on it, using the difference's DifferenceObjectType to choose what to inspect.
 * GetRelatedObjects reads the difference row, deserializes its stored comparison, and then walks
 * foreign keys, index and trigger targets, or view references. Candidate rows from the same
 * comparison are first narrowed with a LIKE over their serialized text and then checked exactly
 * after deserializing. Each related object is reported as an entry with the same fields, and
 * FindDifference attaches the matching difference's id and status when that object also appears in
 * the comparison, leaving them null otherwise.
 */
using DatabaseObjects;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using DraraVia.Dto;
using DraraVia.Models;

namespace DraraVia.Services
{
    public class DependencyGraphService : IDependencyGraphService
    {
        /// <summary>
        /// Holds the ComparisonModels rows; every lookup below is limited to one
        /// ComparisonResultId.
        /// </summary>
        private readonly PgCompareContext m_Context;

        public DependencyGraphService(PgCompareContext context)
        {
            m_Context = context;
        }

        /// <summary>
        /// Returns null when the difference is not found; otherwise a tuple of two lists. Each
        /// entry carries differenceId, status, name, schema, objectType and type, where type is
        /// "FK: " plus the constraint name for foreign-key links and null elsewhere. The (int?) and
        /// (string?) casts in the entries below give these properties the same types in every
        /// branch.
        /// </summary>
        public (IList<dynamic> DependsOn, IList<dynamic> Dependents)? GetRelatedObjects(int comparisonId, int differenceId)
        {
            // The comparison id and difference id are matched against the rows returned by the raw
            // SELECT, and the first match is used.
            var difference = m_Context.ComparisonModels
                .FromSqlRaw("SELECT Id, ComparisonResultId, SerializedComparison, Status, Name, XSchema, YSchema, DifferenceObjectType, X, Y FROM ComparisonModels")
                .FirstOrDefault(c => c.ComparisonResultId == comparisonId && c.Id == differenceId);

            if (difference == null)
            {
                return null;
            }

            // The stored comparison holds the compared objects and, for tables, sub-comparisons
            // such as constraints.
            var comparisonDto = JsonConvert.DeserializeObject<ComparisonDto>(difference.SerializedComparison, ComparisonModel.SerializationSettings)!;
            var dependsOn = new List<dynamic>();
            var dependents = new List<dynamic>();
            var objectType = difference.DifferenceObjectType;
            // An object may exist on only one side, so the X schema is used when present and the Y
            // schema otherwise; the compared objects below use the same X-then-Y fallback.
            var schema = difference.XSchema ?? difference.YSchema;
            var objectName = difference.Name;

            switch (objectType)
            {
                case "Table":
                {
                    // Each foreign key on this table is a dependency on the table it references.
                    foreach (var sub in comparisonDto.SubComparisons ?? new List<ComparisonDto>())
                    {
                        if (sub.ComparisonOfType == typeof(IForeignKeyConstraint))
                        {
                            var fk = (sub.XObject ?? sub.YObject) as IForeignKeyConstraint;
                            if (fk != null)
                            {
                                // Null when the referenced table has no difference in this
                                // comparison; the entry is still added, with null differenceId and
                                // status.
                                var differenceRef = FindDifference(comparisonId, fk.ReferencedTable, fk.ReferencedTableSchema);

                                dependsOn.Add(new
                                {
                                    differenceId = differenceRef?.DifferenceId,
                                    status = differenceRef?.Status,
                                    name = fk.ReferencedTable,
                                    schema = fk.ReferencedTableSchema,
                                    objectType = "Table",
                                    type = "FK: " + fk.Name
                                });
                            }
                        }
                    }

                    // LIKE pattern with % and _ escaped by a backslash, which is the escape
                    // character passed to EF.Functions.Like. For table "order_items" the pattern
                    // is "%order\_items%", so the underscore matches only itself. The match is
                    // just a substring test on the JSON text (table "order" also matches rows that
                    // mention "orders"), hence the exact name and schema checks after
                    // deserializing.
                    var nameLike = "%" + objectName.Replace("%", "\\%").Replace("_", "\\_") + "%";

                    var indexDifferences = m_Context.ComparisonModels
                        .Where(c => c.ComparisonResultId == comparisonId)
                        .Where(c => c.DifferenceObjectType == "Index")
                        .Where(c => EF.Functions.Like(c.SerializedComparison, nameLike, "\\"))
                        .ToList();

                    foreach (var indexDifference in indexDifferences)
                    {
                        var indexComparisonDto = JsonConvert.DeserializeObject<ComparisonDto>(indexDifference.SerializedComparison, ComparisonModel.SerializationSettings)!;
                        var indexObject = (indexComparisonDto.XObject ?? indexComparisonDto.YObject) as IIndex;

                        // Keeps only indexes whose TableName equals this table and whose
                        // difference lies in the same schema on either side.
                        if (indexObject != null && indexObject.TableName == objectName &&
                            (indexDifference.XSchema == schema || indexDifference.YSchema == schema))
                        {
                            dependents.Add(new
                            {
                                differenceId = (int?)indexDifference.Id,
                                status = indexDifference.Status,
                                name = indexDifference.Name,
                                schema = indexDifference.XSchema ?? indexDifference.YSchema,
                                objectType = "Index",
                                type = (string?)null
                            });
                        }
                    }

                    var triggerDifferences = m_Context.ComparisonModels
                        .Where(c => c.ComparisonResultId == comparisonId)
                        .Where(c => c.DifferenceObjectType == "Trigger")
                        .Where(c => EF.Functions.Like(c.SerializedComparison, nameLike, "\\"))
                        .ToList();

                    foreach (var triggerDifference in triggerDifferences)
                    {
                        var triggerComparisonDto = JsonConvert.DeserializeObject<ComparisonDto>(triggerDifference.SerializedComparison, ComparisonModel.SerializationSettings)!;
                        var triggerObject = (triggerComparisonDto.XObject ?? triggerComparisonDto.YObject) as ITrigger;

                        // The same exact check for triggers, using the trigger's RelationName.
                        if (triggerObject != null && triggerObject.RelationName == objectName &&
                            (triggerDifference.XSchema == schema || triggerDifference.YSchema == schema))
                        {
                            dependents.Add(new
                            {
                                differenceId = (int?)triggerDifference.Id,
                                status = triggerDifference.Status,
                                name = triggerDifference.Name,
                                schema = triggerDifference.XSchema ?? triggerDifference.YSchema,
                                objectType = "Trigger",
                                type = (string?)null
                            });
                        }
                    }

                    // Other table differences that might hold a foreign key to this table; the
                    // current difference is excluded, so a self-referencing key does not list the
                    // table as its own dependent.
                    var tableDifferences = m_Context.ComparisonModels
                        .Where(c => c.ComparisonResultId == comparisonId)
                        .Where(c => c.DifferenceObjectType == "Table")
                        .Where(c => c.Id != differenceId)
                        .Where(c => EF.Functions.Like(c.SerializedComparison, nameLike, "\\"))
                        .ToList();

                    // Ids of referencing tables already reported.
                    var seenParentIds = new HashSet<int>();

                    foreach (var tableDifference in tableDifferences)
                    {
                        if (seenParentIds.Contains(tableDifference.Id)) continue;

                        var tableDifferenceDto = JsonConvert.DeserializeObject<ComparisonDto>(tableDifference.SerializedComparison, ComparisonModel.SerializationSettings)!;

                        foreach (var sub in tableDifferenceDto.SubComparisons ?? new List<ComparisonDto>())
                        {
                            if (sub.ComparisonOfType != typeof(IForeignKeyConstraint)) continue;

                            var fkObject = (sub.XObject ?? sub.YObject) as IForeignKeyConstraint;
                            if (fkObject == null) continue;
                            // Both name and schema must match, so a same-named table in another
                            // schema is not reported.
                            if (fkObject.ReferencedTable != objectName) continue;
                            if (fkObject.ReferencedTableSchema != schema) continue;

                            seenParentIds.Add(tableDifference.Id);

                            dependents.Add(new
                            {
                                differenceId = (int?)tableDifference.Id,
                                status = tableDifference.Status,
                                name = tableDifference.Name,
                                schema = tableDifference.XSchema ?? tableDifference.YSchema,
                                objectType = "Table",
                                type = "FK: " + fkObject.Name
                            });
                            // A table with several foreign keys to this one is reported once,
                            // labelled with the first matching key.
                            break;
                        }
                    }
                    break;
                }
                case "View":
                {
                    // A view without a recorded list of referenced objects leaves both lists
                    // empty.
                    if ((comparisonDto.XObject ?? comparisonDto.YObject) is not IView view || view.ReferencedObjects == null)
                    {
                        break;
                    }

                    foreach (var referenced in view.ReferencedObjects)
                    {
                        var differenceRef = FindDifference(comparisonId, referenced.ReferencedObject.Name, referenced.ReferencedObject.SchemaName);

                        // Referenced objects can be of any type; objectType is the name of their
                        // ReferencedObjectType value.
                        dependsOn.Add(new
                        {
                            differenceId = differenceRef?.DifferenceId,
                            status = differenceRef?.Status,
                            name = referenced.ReferencedObject.Name,
                            schema = referenced.ReferencedObject.SchemaName,
                            objectType = referenced.ReferencedObjectType.ToString(),
                            type = (string?)null
                        });
                    }
                    break;
                }
                case "Index":
                {
                    if ((comparisonDto.XObject ?? comparisonDto.YObject) is not IIndex index)
                    {
                        break;
                    }

                    // The index's table is looked up in the index difference's own schema, and the
                    // entry reports that schema.
                    var differenceRef = FindDifference(comparisonId, index.TableName, schema!);

                    dependsOn.Add(new
                    {
                        differenceId = differenceRef?.DifferenceId,
                        status = differenceRef?.Status,
                        name = index.TableName,
                        schema,
                        objectType = "Table",
                        type = (string?)null
                    });
                    break;
                }
                case "Trigger":
                {
                    if ((comparisonDto.XObject ?? comparisonDto.YObject) is not ITrigger trigger)
                    {
                        break;
                    }

                    // Likewise, the trigger's table is taken to be in the trigger difference's
                    // schema.
                    var tableDifferenceRef = FindDifference(comparisonId, trigger.RelationName, schema!);

                    dependsOn.Add(new
                    {
                        differenceId = tableDifferenceRef?.DifferenceId,
                        status = tableDifferenceRef?.Status,
                        name = trigger.RelationName,
                        schema,
                        objectType = "Table",
                        type = (string?)null
                    });

                    // A trigger without a function name gets only the table entry; otherwise the
                    // function is looked up in the trigger's FunctionSchema.
                    if (!string.IsNullOrEmpty(trigger.FunctionName))
                    {
                        var functionDifferenceRef = FindDifference(comparisonId, trigger.FunctionName, trigger.FunctionSchema!);

                        dependsOn.Add(new
                        {
                            differenceId = functionDifferenceRef?.DifferenceId,
                            status = functionDifferenceRef?.Status,
                            name = trigger.FunctionName,
                            schema = trigger.FunctionSchema,
                            objectType = "Function",
                            type = (string?)null
                        });
                    }
                    break;
                }
            }

            // Object types other than Table, View, Index and Trigger reach here with both lists
            // empty.
            return (dependsOn, dependents);
        }

        /// <summary>
        /// Matches on comparison, name and either side's schema only, whatever the object type, and
        /// returns the first such row or null.
        /// </summary>
        private DifferenceRef? FindDifference(int comparisonId, string name, string schema)
        {
            return m_Context.ComparisonModels
                .Where(c => c.ComparisonResultId == comparisonId && c.Name == name && (c.XSchema == schema || c.YSchema == schema))
                .Select(c => new DifferenceRef { DifferenceId = c.Id, Status = c.Status })
                .FirstOrDefault();
        }

        /// <summary>
        /// Projection target, so only the id and status columns are read for a related object.
        /// </summary>
        private sealed class DifferenceRef
        {
            public int DifferenceId { get; set; }
            public string Status { get; set; } = null!;
        }
    }
}
