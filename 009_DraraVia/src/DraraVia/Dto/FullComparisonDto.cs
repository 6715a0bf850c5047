/*
 * Converts a full schema comparison result into a serializable shape and back again. The
 * constructor walks each of the twelve category collections on the source, wraps every typed
 * comparison in a ComparisonDto and copies Status. ToFullComparison reverses this: it builds a new
 * FullComparison and casts each converted entry back to the typed comparison for its category. The
 * parameterless constructor lets Newtonsoft.Json create an empty instance and then set properties,
 * so any list may still be null afterwards. The reverse conversion treats such null lists as
 * empty.
 */
using Comparing.ComparableDatabaseObjects.Interfaces;
using DatabaseObjects;
using Newtonsoft.Json;

namespace DraraVia.Dto
{
    public class FullComparisonDto
    {
        public FullComparisonDto(Comparison.FullComparison fullComparison)
        {
            // Rejecting null up front means the method fails before any list is assigned, rather
            // than failing partway through building a half-filled object.
            if (fullComparison == null)
            {
                throw new ArgumentNullException(nameof(fullComparison));
            }

            // Every category gets a fresh list that is filled in the source's order. An empty
            // source category therefore yields an empty list, never null, and the constructed DTO
            // always has all twelve lists set.
            TableComparisons = [];
            foreach (Comparison.Comparison<ITable> tableComparison in fullComparison.TableComparisons)
            {
                TableComparisons.Add(new ComparisonDto(tableComparison));
            }

            DatabaseComparisons = [];
            foreach (Comparison.Comparison<IDatabase> databaseComparison in fullComparison.DatabaseComparisons)
            {
                DatabaseComparisons.Add(new ComparisonDto(databaseComparison));
            }

            ViewComparisons = [];
            foreach (Comparison.Comparison<IView> viewComparison in fullComparison.ViewComparisons)
            {
                ViewComparisons.Add(new ComparisonDto(viewComparison));
            }

            TriggerComparisons = [];
            foreach (Comparison.Comparison<ITrigger> triggerComparison in fullComparison.TriggerComparisons)
            {
                TriggerComparisons.Add(new ComparisonDto(triggerComparison));
            }

            FunctionComparisons = [];
            foreach (Comparison.Comparison<IFunction> function in fullComparison.FunctionComparisons)
            {
                FunctionComparisons.Add(new ComparisonDto(function));
            }

            RoleComparisons = [];
            foreach (Comparison.Comparison<IRole> role in fullComparison.RoleComparisons)
            {
                RoleComparisons.Add(new ComparisonDto(role));
            }

            IndexComparisons = [];
            foreach (Comparison.Comparison<IIndex> index in fullComparison.IndexComparisons)
            {
                IndexComparisons.Add(new ComparisonDto(index));
            }

            SchemaComparisons = [];
            foreach (Comparison.Comparison<ISchema> schema in fullComparison.SchemaComparisons)
            {
                SchemaComparisons.Add(new ComparisonDto(schema));
            }

            CompositeTypeComparisons = [];
            foreach (Comparison.Comparison<ICompositeType> compositeType in fullComparison.CompositeTypeComparisons)
            {
                CompositeTypeComparisons.Add(new ComparisonDto(compositeType));
            }

            DomainComparisons = [];
            foreach (Comparison.Comparison<IDomain> domain in fullComparison.DomainComparisons)
            {
                DomainComparisons.Add(new ComparisonDto(domain));
            }

            ExtensionComparisons = [];
            foreach (Comparison.Comparison<IExtension> extension in fullComparison.ExtensionComparisons)
            {
                ExtensionComparisons.Add(new ComparisonDto(extension));
            }

            MaterializedViewComparisons = [];
            foreach (Comparison.Comparison<IMaterializedView> mvComparison in fullComparison.MaterializedViewComparisons)
            {
                MaterializedViewComparisons.Add(new ComparisonDto(mvComparison));
            }

            // Status is copied verbatim, and ToFullComparison copies it back unchanged, so a round
            // trip keeps the same string.
            Status = fullComparison.Status;
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor during deserialization and then assigns whatever
        /// properties appear in the JSON. A category missing from the JSON leaves its property
        /// null, since nothing here initializes it.
        /// </summary>
        [JsonConstructor]
        public FullComparisonDto()
        {
        }

        /// <summary>
        /// The setters are public so the serializer can assign the lists after calling the
        /// parameterless constructor. Each list holds ComparisonDto entries, whose concrete
        /// comparison type is only restored by ToFullComparison.
        /// </summary>
        public IList<ComparisonDto> TableComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> DatabaseComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> ViewComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> TriggerComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> FunctionComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> RoleComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> IndexComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> SchemaComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> CompositeTypeComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> DomainComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> ExtensionComparisons
        {
            get;
            set;
        }

        public IList<ComparisonDto> MaterializedViewComparisons
        {
            get;
            set;
        }

        /// <summary>
        /// The value is carried as a plain string and is not checked or interpreted by either
        /// conversion.
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        public Comparison.FullComparison ToFullComparison()
        {
            // The category collections of the new result are filled by calling Add directly on
            // them. This method therefore expects a freshly created FullComparison to expose those
            // collections ready to receive items.
            Comparison.FullComparison fullComparison = new Comparison.FullComparison
            {
                Status = Status
            };
            // The null-coalescing fallback turns a null list, such as one left unset by
            // deserialization, into zero iterations. That category of the result then stays empty
            // instead of throwing.
            foreach (ComparisonDto comparison in TableComparisons ?? new List<ComparisonDto>())
            {
                // The as cast yields null when ToComparison returns a comparison of some other
                // item type, and that null is added as an entry rather than raising an exception.
                // For example, a DTO holding a view comparison placed in TableComparisons would
                // add one null to the table list.
                fullComparison.TableComparisons.Add(comparison.ToComparison() as Comparison.Comparison<ITable>);
            }

            foreach (ComparisonDto comparison in DatabaseComparisons ?? new List<ComparisonDto>())
            {
                fullComparison.DatabaseComparisons.Add(comparison.ToComparison() as Comparison.Comparison<IDatabase>);
            }

            foreach (ComparisonDto comparison in ViewComparisons ?? new List<ComparisonDto>())
            {
                fullComparison.ViewComparisons.Add(comparison.ToComparison() as Comparison.Comparison<IView>);
            }

            foreach (ComparisonDto comparison in TriggerComparisons ?? new List<ComparisonDto>())
            {
                fullComparison.TriggerComparisons.Add(comparison.ToComparison() as Comparison.Comparison<ITrigger>);
            }

            // This explicit null check has the same effect as the fallback list used for the first
            // four categories. A null FunctionComparisons leaves the function list of the result
            // empty.
            if (FunctionComparisons != null)
            {
                foreach (ComparisonDto comparison in FunctionComparisons)
                {
                    fullComparison.FunctionComparisons.Add(comparison.ToComparison() as Comparison.Comparison<IFunction>);
                }
            }

            // The same null skip and as cast rule applies here and to each category below: null
            // lists are ignored, and mismatched entries become null items.
            if (RoleComparisons != null)
            {
                foreach (ComparisonDto comparison in RoleComparisons)
                {
                    fullComparison.RoleComparisons.Add(comparison.ToComparison() as Comparison.Comparison<IRole>);
                }
            }

            if (IndexComparisons != null)
            {
                foreach (ComparisonDto comparison in IndexComparisons)
                {
                    fullComparison.IndexComparisons.Add(comparison.ToComparison() as Comparison.Comparison<IIndex>);
                }
            }

            if (SchemaComparisons != null)
            {
                foreach (ComparisonDto comparison in SchemaComparisons)
                {
                    fullComparison.SchemaComparisons.Add(comparison.ToComparison() as Comparison.Comparison<ISchema>);
                }
            }

            if (CompositeTypeComparisons != null)
            {
                foreach (ComparisonDto comparison in CompositeTypeComparisons)
                {
                    fullComparison.CompositeTypeComparisons.Add(comparison.ToComparison() as Comparison.Comparison<ICompositeType>);
                }
            }

            if (DomainComparisons != null)
            {
                foreach (ComparisonDto comparison in DomainComparisons)
                {
                    fullComparison.DomainComparisons.Add(comparison.ToComparison() as Comparison.Comparison<IDomain>);
                }
            }

            if (ExtensionComparisons != null)
            {
                foreach (ComparisonDto comparison in ExtensionComparisons)
                {
                    fullComparison.ExtensionComparisons.Add(comparison.ToComparison() as Comparison.Comparison<IExtension>);
                }
            }

            // Materialized views are the last category handled, matching the order used in the
            // constructor, so each list lines up with the same collection it came from.
            if (MaterializedViewComparisons != null)
            {
                foreach (ComparisonDto comparison in MaterializedViewComparisons)
                {
                    fullComparison.MaterializedViewComparisons.Add(comparison.ToComparison() as Comparison.Comparison<IMaterializedView>);
                }
            }

            // The DTO's own lists are only read, never changed, so the same DTO can be converted
            // more than once. Each call returns a new, independent FullComparison.
            return fullComparison;
        }
    }
}
