/*
 * Plain data holder for one index, filled by IndexFactory and IndexMaker, with no logic of its
 * own. Columns and IncludedColumns are set only by those builders, while ExclusionDefinition
 * starts as an empty string.
 */
using System;
using System.Collections.Generic;

namespace DatabaseObjects.Postgres
{
    internal class Index : IIndex
    {
        public string ExclusionDefinition { get; set; } = string.Empty;
        public Index()
        {
        }

        public bool IsUnique { get; set; }

        public bool IsImmediate { get; set; }

        public bool IsExclusion { get; set; }

        public bool IsPrimary { get; set; }

        public string? AccessMethod { get; set; }

        public string? TableName { get; set; }

        public string? Comment { get; set; }

        public string? Name { get; set; }

        public string? SchemaName { get; set; }

        public uint Oid { get; set; }

        public List<IColumnName> Columns { get; set; }

        public string? Tablespace { get; set; }

        public string? Predicate { get; set; }

        public List<IColumnName> IncludedColumns { get; set; }
    }
}
