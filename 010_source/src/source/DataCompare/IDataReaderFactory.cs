/*
 * Builds a DataReaderInfo for a relation from its sort columns and optional excluded columns.
 */
using System.Collections.Generic;
using DatabaseObjects;

namespace DataCompare;

public interface IDataReaderFactory
{
    DataReaderInfo Create(IRelation relation, IList<ColumnName> sortColumns, IList<string>? excludeColumns = null);
}
