/*
 * Carries the result of comparing two comparison runs, A and B: per-category counts of how objects
 * moved between them, plus one item per object with its status in each run.
 */
using System.Collections.Generic;

namespace DraraVia.Dto
{
    public class ComparisonDeltaDto
    {
        public int ComparisonAId { get; set; }
        public string ComparisonADate { get; set; }
        public int ComparisonBId { get; set; }
        public string ComparisonBDate { get; set; }
        public int Fixed { get; set; }
        public int Regressed { get; set; }
        public int NewObject { get; set; }
        public int Removed { get; set; }
        public int StatusChanged { get; set; }
        public int Unchanged { get; set; }
        public List<ComparisonDeltaItemDto> Items { get; set; }
    }

    public class ComparisonDeltaItemDto
    {
        public string Name { get; set; }
        public string ObjectType { get; set; }
        public string Schema { get; set; }
        public string Table { get; set; }
        public string StatusInA { get; set; }
        public string StatusInB { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Nullable, so an item can lack a difference id in either run.
        /// </summary>
        public int? DifferenceIdInA { get; set; }
        public int? DifferenceIdInB { get; set; }
    }
}
