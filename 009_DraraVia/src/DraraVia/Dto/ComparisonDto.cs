/*
 * Converts a Comparison tree to and from a shape with settable properties that Json.NET can write
 * and read. The constructor copies a comparison and, recursively, its sub-comparisons.
 * ToComparison rebuilds the generic Comparison<T> by reflection from the stored type argument. The
 * report services deserialize stored JSON into this type and call ToComparison before they read
 * any differences.
 */
using Comparison;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using Newtonsoft.Json;

namespace DraraVia.Dto
{
    // A Comparison as stored in ComparisonModels.SerializedComparison (with ComparisonModel.SerializationSettings):
    // ComparisonOfType is the T of the Comparison<T>, the objects and differences keep their types through $type.
    public class ComparisonDto
    {
        public ComparisonDto(Comparison.Comparison comparison)
        {
            if (comparison == null)
            {
                throw new ArgumentNullException(nameof(comparison));
            }

            // The comparison's runtime type must be generic, because First() throws when there are
            // no type arguments.
            ComparisonOfType = comparison.GetType().GetGenericArguments().First();
            XObject = comparison.XObject;
            YObject = comparison.YObject;
            Oid = comparison.Oid;
            Comment = comparison.Comment;
            ComparisonObjectType = comparison.ComparisonObjectType;
            Differences = comparison.Differences.ToList();
            // Each sub-comparison becomes its own dto, so the whole tree is copied depth first.
            SubComparisons = comparison.SubComparisons.Select(c => new ComparisonDto(c)).ToList();
        }

        /// <summary>
        /// Json.NET calls this empty constructor and then fills the properties through their
        /// setters.
        /// </summary>
        [JsonConstructor]
        public ComparisonDto()
        {
        }

        public Type ComparisonOfType { get; set; }
        public INameable XObject { get; set; }
        public INameable YObject { get; set; }
        public uint Oid { get; set; }
        public string Comment { get; set; }
        public ComparisonObjectType ComparisonObjectType { get; set; }
        public List<IDifference> Differences { get; set; }
        public List<ComparisonDto> SubComparisons { get; set; }

        public Comparison.Comparison ToComparison()
        {
            // Calls the Comparison<T> constructor that takes the two objects, with T restored from
            // ComparisonOfType.
            var comparison = (Comparison.Comparison)Activator.CreateInstance(
                typeof(Comparison.Comparison<>).MakeGenericType(ComparisonOfType), XObject, YObject);
            comparison.Oid = Oid;
            comparison.Comment = Comment;
            comparison.ComparisonObjectType = ComparisonObjectType;
            // A null list, as when the JSON lacks it, is treated as empty.
            foreach (var difference in Differences ?? new List<IDifference>())
            {
                comparison.Add(difference);
            }

            foreach (var subComparison in SubComparisons ?? new List<ComparisonDto>())
            {
                // Each sub-comparison is rebuilt recursively before it is added, so nested levels
                // come back whole.
                comparison.Add(subComparison.ToComparison());
            }

            return comparison;
        }
    }
}
