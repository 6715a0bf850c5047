/*
 * Describes an index read-only: key Columns and extra IncludedColumns, access method, table,
 * tablespace, predicate, exclusion definition, and unique, primary, exclusion and immediate flags.
 */
namespace DatabaseObjects {
    public interface IIndex : INameable {
        bool IsUnique { get; }
        string AccessMethod { get; }
        bool IsImmediate { get;  }
        bool IsExclusion { get;  }
        bool IsPrimary { get;  }
        string TableName { get; }
        string Tablespace { get; }
        string Predicate { get; }
        List<IColumnName> Columns { get; }
        List<IColumnName> IncludedColumns { get; }
        string ExclusionDefinition { get; }
    }
}
