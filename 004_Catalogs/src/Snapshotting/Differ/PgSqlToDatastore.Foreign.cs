/*
 * Sorts catalog rows into one shared PgCatalog according to each row's runtime type. A caller
 * builds an ObjectAdder around a catalog and then passes rows one at a time to AddObject.
 * AddObject walks an if/else chain of type tests and stores the row in the matching collection.
 * The row goes either under a key taken from the row itself or into a per-parent bucket that is
 * created on first use. Keyed dictionaries reject a repeated key by throwing. An unrecognised
 * type, null included, ends in NotImplementedException, so callers must pass only row types the
 * chain handles.
 */
using System;
using System.Collections.Generic;
using Catalogs;
using V2 = Catalogs.V2;

namespace CatalogBuilders;

/// <summary>
/// Holds no state beyond the target catalog. No branch reads another kind's collection, so rows of
/// different kinds can arrive in any order, for example attributes before the class that owns them.
/// </summary>
internal class ObjectAdder
{
    /// <summary>
    /// Every branch writes into this catalog, and the catalog is filled in place. Being readonly,
    /// the field is never pointed at a different catalog after construction.
    /// </summary>
    private readonly Catalogs.PgCatalog m_DataStore;

    public ObjectAdder(Catalogs.PgCatalog dataStore)
    {
        // Nothing in the catalog is cleared here, so entries already present stay. Keyed Add calls
        // below throw if a new row repeats one of those keys.
        m_DataStore = dataStore;
    }

    /// <summary>
    /// Routes o by testing its runtime type against each branch in turn. Because "is" also matches
    /// derived types, the first matching test wins. If one of these types derived from another,
    /// moving a branch above another could change where a row lands. A throwing Add stops the call,
    /// leaving the catalog with whatever earlier steps in the same call already stored.
    /// </summary>
    public void AddObject(object o)
    {
        // This is a huge nasty block of stuff.  Would be better to have one big dictionary of "type" to "add to" and "type" to "lookup key extraction"
        // instead of the current "if/else" block lookup.

        if (o is PgClass)
        {
            var pgClass = (PgClass)o;
            // A view is stored twice: in PgViews here and in PgClasses just below, both under the
            // same Oid. Every other relation kind goes only to PgClasses. PgViews is written
            // first, so a repeated Oid that throws in PgClasses leaves the view in PgViews but not
            // in PgClasses.
            if (pgClass.RelationKind == RelationKind.View)
            {
                m_DataStore.PgViews.Add(pgClass.Oid, pgClass);
            }
            m_DataStore.PgClasses.Add(pgClass.Oid, pgClass);
        }
        else if (o is V2.PgTablePartition)
        {
            var pgTablePartition = (V2.PgTablePartition)o;
            // Partitions are grouped by their parent's Oid. The first partition seen for a parent
            // creates the bucket through target-typed new(), and later ones with the same
            // ParentOid join it. A table with three partitions therefore ends with one bucket
            // holding three rows, in arrival order.
            if (!m_DataStore.PgTablePartitions.ContainsKey(pgTablePartition.ParentOid))
            {
                m_DataStore.PgTablePartitions[pgTablePartition.ParentOid] = new();
            }
            m_DataStore.PgTablePartitions[pgTablePartition.ParentOid].Add(pgTablePartition);
        }
        else if (o is V2.PgClassOrdinaryTable)
        {
            var pgClassOrdinaryTable = (V2.PgClassOrdinaryTable)o;
            // The V2 relation kinds (ordinary tables, indexes, views, materialized views) each
            // have their own dictionary keyed by Oid, apart from PgClasses. A second object with
            // the same Oid in the same kind makes Add throw.
            m_DataStore.PgClassOrdinaryTables.Add(pgClassOrdinaryTable.Oid, pgClassOrdinaryTable);
        }
        else if (o is V2.PgClassIndex)
        {
            var pgClassIndex = (V2.PgClassIndex)o;
            m_DataStore.PgClassIndexes.Add(pgClassIndex.Oid, pgClassIndex);
        }
        else if (o is V2.PgClassView)
        {
            var pgClassView = (V2.PgClassView)o;
            m_DataStore.PgClassViews.Add(pgClassView.Oid, pgClassView);
        }
        else if (o is V2.PgClassMaterializedView)
        {
            var pgClassMaterializedView = (V2.PgClassMaterializedView)o;
            m_DataStore.PgClassMaterializedViews.Add(pgClassMaterializedView.Oid, pgClassMaterializedView);
        }
        else if (o is ViewDependency)
        {
            var viewDependency = (ViewDependency)o;
            // Several dependency rows can share one Oid, so they are collected in a bucket per Oid
            // rather than keyed uniquely. A repeated Oid adds to the bucket instead of throwing.
            if (!m_DataStore.ViewDependencies.ContainsKey(viewDependency.Oid))
            {
                m_DataStore.ViewDependencies[viewDependency.Oid] = new();
            }
            m_DataStore.ViewDependencies[viewDependency.Oid].Add(viewDependency);
        }
        else if (o is V2.PgPolicy)
        {
            var pgPolicy = (V2.PgPolicy)o;
            // Policies are bucketed by Oid, so rows with the same Oid accumulate instead of
            // throwing.
            if (!m_DataStore.PgPolicies.ContainsKey(pgPolicy.Oid))
            {
                m_DataStore.PgPolicies[pgPolicy.Oid] = new();
            }
            m_DataStore.PgPolicies[pgPolicy.Oid].Add(pgPolicy);
        }
        else if (o is V2.PgPolicyRole)
        {
            var pgPolicyRole = (V2.PgPolicyRole)o;
            // Same bucketing as policies: each policy-role row is appended under its Oid, and one
            // Oid can carry several rows.
            if (!m_DataStore.PgPolicyRoles.ContainsKey(pgPolicyRole.Oid))
            {
                m_DataStore.PgPolicyRoles[pgPolicyRole.Oid] = new();
            }
            m_DataStore.PgPolicyRoles[pgPolicyRole.Oid].Add(pgPolicyRole);
        }
        else if (o is PgAttribute)
        {
            var pgAttribute = (PgAttribute)o;
            // The filter runs before any collection is touched. An attribute with AttNum -3 or 0
            // is never stored, while AttNum 1 is. A relation whose rows are all filtered out gets
            // no bucket at all.
            if (pgAttribute.AttNum <= 0)
            {
                // ignoring system columns for now (id, version, xmin, xmax, etc.)
                return;
            }
            // Columns are grouped by AttRelId in the order AddObject receives them; nothing here
            // sorts them by AttNum.
            if (!m_DataStore.PgAttributes.ContainsKey(pgAttribute.AttRelId))
            {
                m_DataStore.PgAttributes[pgAttribute.AttRelId] = new ();
            }
            m_DataStore.PgAttributes[pgAttribute.AttRelId].Add(pgAttribute);
        }
        else if (o is V2.PgOrdinaryTableAttribute)
        {
            var pgOrdinaryTableAttribute = (V2.PgOrdinaryTableAttribute)o;
            // The V2 attribute kinds and PgFkReferencedColumn do not apply the AttNum filter
            // above. Each is bucketed by AttRelId into its own dictionary, so a column with AttNum
            // 0 or below is kept here.
            if (!m_DataStore.PgOrdinaryTableAttributes.ContainsKey(pgOrdinaryTableAttribute.AttRelId))
            {
                m_DataStore.PgOrdinaryTableAttributes[pgOrdinaryTableAttribute.AttRelId] = new ();
            }
            m_DataStore.PgOrdinaryTableAttributes[pgOrdinaryTableAttribute.AttRelId].Add(pgOrdinaryTableAttribute);
        }
        else if (o is PgFkReferencedColumn)
        {
            var pgFkReferencedColumn = (PgFkReferencedColumn)o;
            if (!m_DataStore.PgFkReferencedColumns.ContainsKey(pgFkReferencedColumn.AttRelId))
            {
                m_DataStore.PgFkReferencedColumns[pgFkReferencedColumn.AttRelId] = new ();
            }
            m_DataStore.PgFkReferencedColumns[pgFkReferencedColumn.AttRelId].Add(pgFkReferencedColumn);
        }
        else if (o is V2.PgOrdinaryForeignTableAttribute)
        {
            var pgOrdinaryForeignTableAttribute = (V2.PgOrdinaryForeignTableAttribute)o;
            if (!m_DataStore.PgOrdinaryForeignTableAttributes.ContainsKey(pgOrdinaryForeignTableAttribute.AttRelId))
            {
                m_DataStore.PgOrdinaryForeignTableAttributes[pgOrdinaryForeignTableAttribute.AttRelId] = new();
            }
            m_DataStore.PgOrdinaryForeignTableAttributes[pgOrdinaryForeignTableAttribute.AttRelId].Add(pgOrdinaryForeignTableAttribute);
        }
        else if (o is V2.PgClassCompositeTypeAttribute)
        {
            var pgClassCompositeTypeAttribute = (V2.PgClassCompositeTypeAttribute)o;
            if (!m_DataStore.PgCompositeTypeAttributes.ContainsKey(pgClassCompositeTypeAttribute.AttRelId))
            {
                m_DataStore.PgCompositeTypeAttributes[pgClassCompositeTypeAttribute.AttRelId] = new ();
            }
            m_DataStore.PgCompositeTypeAttributes[pgClassCompositeTypeAttribute.AttRelId].Add(pgClassCompositeTypeAttribute);
        }
        else if (o is V2.PgClassIndexAttribute)
        {
            var pgIndexAttribute = (V2.PgClassIndexAttribute)o;
            // Index attributes are grouped by IndexOid, not AttRelId, so the buckets line up with
            // the keys of PgClassIndexes rather than with a table.
            if (!m_DataStore.PgClassIndexAttributes.ContainsKey(pgIndexAttribute.IndexOid))
            {
                m_DataStore.PgClassIndexAttributes[pgIndexAttribute.IndexOid] = new();
            }
            m_DataStore.PgClassIndexAttributes[pgIndexAttribute.IndexOid].Add(pgIndexAttribute);
        }
        else if (o is V2.PgStatisticsTableAttribute)
        {
            var pgStatisticsTableAttribute = (V2.PgStatisticsTableAttribute)o;
            // Same per-AttRelId bucketing as the other attribute kinds, stored in the dictionary
            // under this singular name.
            if (!m_DataStore.PgStatisticsTableAttribute.ContainsKey(pgStatisticsTableAttribute.AttRelId))
            {
                m_DataStore.PgStatisticsTableAttribute[pgStatisticsTableAttribute.AttRelId] = new();
            }
            m_DataStore.PgStatisticsTableAttribute[pgStatisticsTableAttribute.AttRelId].Add(pgStatisticsTableAttribute);
        }
        else if (o is V2.PgDomainCheckConstraint)
        {
            var pgDomainCheckConstraint = (V2.PgDomainCheckConstraint)o;
            // Check constraints are grouped by ConTypId, while the domain rows themselves go into
            // PgDomains by Oid in the next branch. A domain with two check constraints yields one
            // bucket of two here.
            if (!m_DataStore.PgDomainCheckConstraints.ContainsKey(pgDomainCheckConstraint.ConTypId))
            {
                m_DataStore.PgDomainCheckConstraints[pgDomainCheckConstraint.ConTypId] = new ();
            }
            m_DataStore.PgDomainCheckConstraints[pgDomainCheckConstraint.ConTypId].Add(pgDomainCheckConstraint);
        }
        else if (o is V2.PgDomainType)
        {
            var domain = (V2.PgDomainType)o;
            m_DataStore.PgDomains.Add(domain.Oid, domain);
        }
        else if (o is V2.PgViewAttribute)
        {
            var pgViewAttribute = (V2.PgViewAttribute)o;
            if (!m_DataStore.PgViewAttributes.ContainsKey(pgViewAttribute.AttRelId))
            {
                m_DataStore.PgViewAttributes[pgViewAttribute.AttRelId] = new ();
            }
            m_DataStore.PgViewAttributes[pgViewAttribute.AttRelId].Add(pgViewAttribute);
        }
        else if (o is PgPartitionedTable)
        {
            var pgPartitionedTable = (PgPartitionedTable)o;
            // Keyed by PartRelId rather than Oid; a second row with the same PartRelId throws.
            m_DataStore.PgPartitionedTables.Add(pgPartitionedTable.PartRelId, pgPartitionedTable);
        }
        else if (o is V2.PgSequence)
        {
            var sequence = (V2.PgSequence)o;
            // Sequences are keyed by SeqRelId, so two sequence rows with the same SeqRelId make
            // Add throw.
            m_DataStore.PgSequences.Add(sequence.SeqRelId, sequence);
        }
        else if (o is V2.PgStatisticExt)
        {
            var pgStatisticsEx = (V2.PgStatisticExt)o;
            // Extended statistics are added without any key extracted here, so this branch makes
            // no duplicate check of its own.
            m_DataStore.PgStatisticsEx.Add(pgStatisticsEx);
        }
        else if (o is PgPublication)
        {
            var publication = (PgPublication)o;
            m_DataStore.PgPublications.Add(publication.Oid, publication);
        }
        else if (o is PgPublicationRel)
        {
            var pgPublicationRel = (PgPublicationRel)o;
            // Publication-relation rows are added without a key extracted here, unlike
            // publications, which are keyed by Oid just above.
            m_DataStore.PgPublicationRel.Add(pgPublicationRel);
        }
        else if (o is PgSubscription)
        {
            var pgSubscription = (PgSubscription)o;
            m_DataStore.PgSubscriptions.Add(pgSubscription.Oid, pgSubscription);
        }
        else if (o is PgNamespace)
        {
            var pgNamespace = (PgNamespace)o;
            m_DataStore.PgNamespaces.Add(pgNamespace.Oid, pgNamespace);
        }
        else if (o is PgDatabase)
        {
            var pgDatabase = (PgDatabase)o;
            m_DataStore.PgDatabases.Add(pgDatabase.Oid, pgDatabase);
        }
        else if (o is PgType)
        {
            var pgType = (PgType)o;
            // Types are keyed by Oid. Domain and enum types have their own V2 dictionaries, filled
            // by separate branches.
            m_DataStore.PgTypes.Add(pgType.Oid, pgType);
        }
        else if (o is V2.PgClassCompositeType)
        {
            var pgClassCompositeType = (V2.PgClassCompositeType)o;
            m_DataStore.PgClassCompositeTypes.Add(pgClassCompositeType.Oid, pgClassCompositeType);
        }
        else if (o is PgFunctionArgumentType)
        {
            var pgFunctionArgumentType = (PgFunctionArgumentType)o;
            m_DataStore.PgFunctionArgumentTypes.Add(pgFunctionArgumentType.Oid, pgFunctionArgumentType);
        }
        else if (o is PgProc)
        {
            var pgProc = (PgProc)o;
            // The two PgProc types land in different collections: the unqualified one in PgProcs
            // and the V2 one in PgFunctions. The same function Oid can therefore appear in both
            // without a collision.
            m_DataStore.PgProcs.Add(pgProc.Oid, pgProc);
        }
        else if (o is V2.PgProc)
        {
            var pgProc = (V2.PgProc)o;
            m_DataStore.PgFunctions.Add(pgProc.Oid, pgProc);
        }
        else if (o is PgLang)
        {
            var pgLanguage = (PgLang)o;
            m_DataStore.PgLangs.Add(pgLanguage.Oid, pgLanguage);
        }
        else if (o is PgCollation)
        {
            var pgCollation = (PgCollation)o;
            m_DataStore.PgCollations.Add(pgCollation.Oid, pgCollation);
        }
        else if (o is PgAm)
        {
            var pgAccessMethod = (PgAm)o;
            m_DataStore.PgAccessMethods.Add(pgAccessMethod.Oid, pgAccessMethod);
        }
        else if (o is PgTablespace)
        {
            var pgTablespace = (PgTablespace)o;
            m_DataStore.PgTablespaces.Add(pgTablespace.Oid, pgTablespace);
        }
        else if (o is PgConstraint)
        {
            // Every constraint is first stored in PgConstraints by Oid, and only then filed by
            // kind. If the Oid repeats, Add throws here before any per-kind dictionary is touched.
            var pgConstraint = (PgConstraint)o;
            m_DataStore.PgConstraints.Add(pgConstraint.Oid, pgConstraint);
            // ConType picks a second place to file the constraint. Rows with "c", "u" or "f" are
            // also stored in a per-relation dictionary keyed by ConRelId and then by the
            // constraint's Oid. For example, a constraint with ConType "f", ConRelId R and Oid C
            // ends up in both PgConstraints[C] and PgFkConstraints[R][C].
            switch (pgConstraint.ConType)
            {
            case "c":
                if (!m_DataStore.PgCheckConstraints.ContainsKey(pgConstraint.ConRelId))
                {
                    // The inner map is keyed by constraint Oid. A repeat within one relation
                    // cannot reach it, because PgConstraints.Add above would already have thrown
                    // for that Oid.
                    m_DataStore.PgCheckConstraints[pgConstraint.ConRelId] = new Dictionary<Oid, PgConstraint>();
                }
                m_DataStore.PgCheckConstraints[pgConstraint.ConRelId].Add(pgConstraint.Oid, pgConstraint);
                break;

            case "u":
                if (!m_DataStore.PgUniqueConstraints.ContainsKey(pgConstraint.ConRelId))
                {
                    m_DataStore.PgUniqueConstraints[pgConstraint.ConRelId] = new Dictionary<Oid, PgConstraint>();
                }
                m_DataStore.PgUniqueConstraints[pgConstraint.ConRelId].Add(pgConstraint.Oid, pgConstraint);
                break;

            case "f":
                if (!m_DataStore.PgFkConstraints.ContainsKey(pgConstraint.ConRelId))
                {
                    m_DataStore.PgFkConstraints[pgConstraint.ConRelId] = new Dictionary<Oid, PgConstraint>();
                }
                m_DataStore.PgFkConstraints[pgConstraint.ConRelId].Add(pgConstraint.Oid, pgConstraint);
                break;

            // Any other ConType value is kept only in PgConstraints and gets no per-relation
            // entry.
            default:
                break;
            }

        }
        else if (o is PgOperator)
        {
            var pgOperator = (PgOperator)o;
            m_DataStore.PgOperators.Add(pgOperator.Oid, pgOperator);
        }
        else if (o is PgDepend)
        {
            var pgDepend = (PgDepend)o;
            // Dependency rows are added without a key extracted here, so this branch does not
            // reject the same row added twice.
            m_DataStore.PgDepends.Add(pgDepend);
        }
        else if (o is RuleTableDependency)
        {
            // Cast inline without a local; otherwise it behaves like the other keyless branches.
            m_DataStore.RuleTableDependencies.Add((RuleTableDependency)o);
        }
        else if (o is SequenceOwnership)
        {
            m_DataStore.SequenceOwnerships.Add((SequenceOwnership)o);
        }
        else if (o is PgAggregate)
        {
            var pgAggregate = (PgAggregate)o;
            m_DataStore.PgAggregates.Add(pgAggregate);
        }
        else if (o is PgAmop)
        {
            var pgAmop = (PgAmop)o;
            // Operator-family members and support procedures are each keyed by their own Oid in
            // separate dictionaries.
            m_DataStore.PgAmops.Add(pgAmop.Oid, pgAmop);
        }
        else if (o is PgAmproc)
        {
            var pgAmproc = (PgAmproc)o;
            m_DataStore.PgAmProcs.Add(pgAmproc.Oid, pgAmproc);
        }
        else if (o is PgAttrDef)
        {
            var pgAttrDef = (PgAttrDef)o;
            m_DataStore.PgAttrDefs.Add(pgAttrDef.Oid, pgAttrDef);
        }
        else if (o is PgAuthMember)
        {
            var pgAuthMember = (PgAuthMember)o;
            m_DataStore.PgAuthMembers.Add(pgAuthMember);
        }
        else if (o is PgCast)
        {
            var pgCast = (PgCast)o;
            m_DataStore.PgCasts.Add(pgCast.Oid, pgCast);
        }
        else if (o is PgEventTrigger)
        {
            var pgEventTrigger = (PgEventTrigger)o;
            m_DataStore.PgEventTriggers.Add(pgEventTrigger);
        }
        else if (o is PgConversion)
        {
            var pgConv = (PgConversion)o;
            m_DataStore.PgConversions.Add(pgConv.Oid, pgConv);
        }
        else if (o is PgDbRoleSetting)
        {
            var pgDbRoleSetting = (PgDbRoleSetting)o;
            m_DataStore.PgDbRoleSettings.Add(pgDbRoleSetting);
        }
        else if (o is PgDefaultAcl)
        {
            var pgDefaultAcl = (PgDefaultAcl)o;
            m_DataStore.PgDefaultAcls.Add(pgDefaultAcl.Oid, pgDefaultAcl);
        }
        else if (o is PgEnumLabel)
        {
            var pgEnumLabel = (PgEnumLabel)o;
            // Enum labels are grouped by EnumTypId in arrival order. The enum type itself is keyed
            // by Oid in PgEnumTypes in the next branch.
            if (!m_DataStore.PgEnumLabels.ContainsKey(pgEnumLabel.EnumTypId))
            {
                m_DataStore.PgEnumLabels[pgEnumLabel.EnumTypId] = new();
            }
            m_DataStore.PgEnumLabels[pgEnumLabel.EnumTypId].Add(pgEnumLabel);
        }
        else if (o is V2.PgEnumType)
        {
            var enumType = (V2.PgEnumType)o;
            m_DataStore.PgEnumTypes.Add(enumType.Oid, enumType);
        }
        else if (o is PgExtension)
        {
            var pgExtension = (PgExtension)o;
            m_DataStore.PgExtensions.Add(pgExtension.Oid, pgExtension);
        }
        else if (o is PgForeignDataWrapper)
        {
            var pgForeignDataWrapper = (PgForeignDataWrapper)o;
            m_DataStore.PgForeignDataWrappers.Add(pgForeignDataWrapper.Oid, pgForeignDataWrapper);
        }
        else if (o is PgForeignServer)
        {
            var pgForeignServer = (PgForeignServer)o;
            m_DataStore.PgForeignServers.Add(pgForeignServer.Oid, pgForeignServer);
        }
        else if (o is V2.PgForeignTable)
        {
            var pgForeignTable = (V2.PgForeignTable)o;
            // Foreign tables are added without a key extracted here, while foreign servers and
            // wrappers above are keyed by Oid.
            m_DataStore.PgForeignTables.Add(pgForeignTable);
        }
        else if (o is PgIndex)
        {
            var pgIndex = (PgIndex)o;
            // The per-table bucket is created before the repeat test. A new bucket only comes into
            // being for an IndRelId not seen yet, and the index is then added to it unless its
            // IndexRelId repeats.
            if (!m_DataStore.PgIndexesByTable.ContainsKey(pgIndex.IndRelId))
            {
                m_DataStore.PgIndexesByTable[pgIndex.IndRelId] = new();
            }
            // TryAdd on IndexRelId makes a repeated index harmless: it returns false and the row
            // is skipped for both collections. Each index thus appears once in PgIndexes and once
            // in its table's list. This is the only branch here that uses TryAdd rather than Add.
            if (m_DataStore.PgIndexes.TryAdd(pgIndex.IndexRelId, pgIndex))
            {
                m_DataStore.PgIndexesByTable[pgIndex.IndRelId].Add(pgIndex);
            }
        }
        else if (o is PgInheritance)
        {
            var pgInheritance = (PgInheritance)o;
            m_DataStore.PgInheritances.Add(pgInheritance);
        }
        else if (o is PgForeignTableInheritance)
        {
            var pgForeignTableInheritance = (PgForeignTableInheritance)o;
            m_DataStore.PgForeignTableInheritances.Add(pgForeignTableInheritance);
        }
        else if (o is PgLargeObject)
        {
            var pgLargeObject = (PgLargeObject)o;
            m_DataStore.PgLargeObjects.Add(pgLargeObject);
        }
        else if (o is PgLargeObjectMetaData)
        {
            var pgLargeObjectMetaData = (PgLargeObjectMetaData)o;
            m_DataStore.PgLargeObjectMetaData.Add(pgLargeObjectMetaData.Oid, pgLargeObjectMetaData);
        }
        else if (o is PgOpClass)
        {
            var pgOpClass = (PgOpClass)o;
            m_DataStore.PgOpClasses.Add(pgOpClass.Oid, pgOpClass);
        }
        else if (o is PgOpFamily)
        {
            var pgOpFamily = (PgOpFamily)o;
            m_DataStore.PgOpFamilies.Add(pgOpFamily.Oid, pgOpFamily);
        }
        else if (o is PgPlTemplate)
        {
            var pgPlTemplate = (PgPlTemplate)o;
            m_DataStore.PgPlTemplates.Add(pgPlTemplate);
        }
        else if (o is PgRange)
        {
            var pgRange = (PgRange)o;
            m_DataStore.PgRanges.Add(pgRange);
        }
        else if (o is PgRewrite)
        {
            var pgRewrite = (PgRewrite)o;
            // Rewrite rules are keyed by Oid. PgRule rows further down are added without a key, in
            // a separate collection.
            m_DataStore.PgRewrites.Add(pgRewrite.Oid, pgRewrite);
        }
        else if (o is PgSecLabel)
        {
            var pgSecLabel = (PgSecLabel)o;
            m_DataStore.PgSecLabels.Add(pgSecLabel);
        }
        else if (o is PgShDepend)
        {
            var pgShDepend = (PgShDepend)o;
            m_DataStore.PgShDepends.Add(pgShDepend);
        }
        else if (o is PgShDescription)
        {
            var pgShDescription = (PgShDescription)o;
            m_DataStore.PgShDescriptions.Add(pgShDescription);
        }
        else if (o is PgShSecLabel)
        {
            var pgShSecLabel = (PgShSecLabel)o;
            m_DataStore.PgShSecLabels.Add(pgShSecLabel);
        }
        else if (o is PgStatistic)
        {
            var pgStatistic = (PgStatistic)o;
            m_DataStore.PgStatistics.Add(pgStatistic);
        }
        else if (o is PgTrigger)
        {
            var pgTrigger = (PgTrigger)o;
            // The unqualified PgTrigger goes to PgTriggers, while V2.PgTrigger in the next branch
            // goes to PgV2Triggers. Each is keyed by its own Oid, so the two never collide.
            m_DataStore.PgTriggers.Add(pgTrigger.Oid, pgTrigger);
        }
        else if (o is V2.PgTrigger)
        {
            var pgTrigger = (V2.PgTrigger)o;
            m_DataStore.PgV2Triggers.Add(pgTrigger.Oid, pgTrigger);
        }
        else if (o is V2.PgTsConfig)
        {
            var pgTsConfig = (V2.PgTsConfig)o;
            // Text-search configurations are keyed by Oid, while their map rows in the next branch
            // are added without a key.
            m_DataStore.PgTsConfigs.Add(pgTsConfig.Oid, pgTsConfig);
        }
        else if (o is PgTsConfigMap)
        {
            var pgTsConfigMap = (PgTsConfigMap)o;
            m_DataStore.PgTsConfigMaps.Add(pgTsConfigMap);
        }
        else if (o is V2.PgTsDict)
        {
            var pgTsDict = (V2.PgTsDict)o;
            m_DataStore.PgTsDictionaries.Add(pgTsDict.Oid, pgTsDict);
        }
        else if (o is PgTsParser)
        {
            var pgTsParser = (PgTsParser)o;
            m_DataStore.PgTsParsers.Add(pgTsParser.Oid, pgTsParser);
        }
        else if (o is PgTsTemplate)
        {
            var pgTsTemplate = (PgTsTemplate)o;
            m_DataStore.PgTsTemplates.Add(pgTsTemplate.Oid, pgTsTemplate);
        }
        else if (o is PgUserMapping)
        {
            var pgUserMapping = (PgUserMapping)o;
            // User mappings are keyed by UmId, not Oid.
            m_DataStore.PgUserMappings.Add(pgUserMapping.UmId, pgUserMapping);
        }
        else if (o is PgAvailableExtension)
        {
            var pgAvailableExtension = (PgAvailableExtension)o;
            // From here down, most branches add the row without extracting a key. The exceptions
            // are PgRole, PgSetting, PgShadow and PgUser, whose Add throws on a repeated key.
            m_DataStore.PgAvailableExtensions.Add(pgAvailableExtension);
        }
        else if (o is PgAvailableExtensionVersion)
        {
            var pgAvailableExtensionVersion = (PgAvailableExtensionVersion)o;
            m_DataStore.PgAvailableExtensionVersions.Add(pgAvailableExtensionVersion);
        }
        else if (o is PgCursor)
        {
            var pgCursor = (PgCursor)o;
            m_DataStore.PgCursors.Add(pgCursor);
        }
        else if (o is PgGroup)
        {
            var pgGroup = (PgGroup)o;
            m_DataStore.PgGroups.Add(pgGroup);
        }
        else if (o is PgInd)
        {
            var pgInd = (PgInd)o;
            m_DataStore.PgInds.Add(pgInd);
        }
        else if (o is PgLock)
        {
            var pgLock = (PgLock)o;
            m_DataStore.PgLocks.Add(pgLock);
        }
        else if (o is PgPreparedStatement)
        {
            var pgPreparedStatement = (PgPreparedStatement)o;
            m_DataStore.PgPreparedStatements.Add(pgPreparedStatement);
        }
        else if (o is PgPreparedXact)
        {
            var pgPreparedXact = (PgPreparedXact)o;
            m_DataStore.PgPreparedXacts.Add(pgPreparedXact);
        }
        else if (o is PgRole)
        {
            var pgRole = (PgRole)o;
            // Roles are keyed by Oid, so a repeated role Oid makes Add throw.
            m_DataStore.PgRoles.Add(pgRole.Oid, pgRole);
        }
        else if (o is PgRule)
        {
            var pgRule = (PgRule)o;
            m_DataStore.PgRules.Add(pgRule);
        }
        else if (o is PgSecLab)
        {
            var pgSecLab = (PgSecLab)o;
            m_DataStore.PgSecLabs.Add(pgSecLab);
        }
        else if (o is PgSetting)
        {
            var pgSetting = (PgSetting)o;
            // Settings are keyed by Name, so two PgSetting rows with the same Name make Add throw.
            m_DataStore.PgSettings.Add(pgSetting.Name, pgSetting);
        }
        else if (o is PgShadow)
        {
            var pgShadow = (PgShadow)o;
            // PgShadow and PgUser are both keyed by UseSysId, but in separate dictionaries, so one
            // id can appear in each.
            m_DataStore.PgShadows.Add(pgShadow.UseSysId, pgShadow);
        }
        else if (o is PgStat)
        {
            var pgStat = (PgStat)o;
            m_DataStore.PgStats.Add(pgStat);
        }
        else if (o is PgTable)
        {
            var pgTable = (PgTable)o;
            m_DataStore.PgTables.Add(pgTable);
        }
        else if (o is PgTimezoneAbbrev)
        {
            var pgTimezoneAbbrev = (PgTimezoneAbbrev)o;
            m_DataStore.PgTimezoneAbbrevs.Add(pgTimezoneAbbrev);
        }
        else if (o is PgTimezoneName)
        {
            var pgTimezoneName = (PgTimezoneName)o;
            m_DataStore.PgTimezoneNames.Add(pgTimezoneName);
        }
        else if (o is PgUser)
        {
            var pgUser = (PgUser)o;
            m_DataStore.PgUsers.Add(pgUser.UseSysId, pgUser);
        }
        else
        {
            // Reached for any type not matched above, and also for null, because every "is" test
            // fails on null. A new catalog row type needs its own branch before this else, or
            // AddObject throws for it.
            throw new NotImplementedException();
        }
    }
}
