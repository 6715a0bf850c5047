using Comparison.Comparers.Cluster;
using DataCompare.Sources;
using DatabaseObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace DataCompare
{
	/// <summary>
	/// Streams two key-ordered readers side by side and reports each row as identical, different,
	/// or present on one side only.
	/// </summary>
	public class DataComparer
	{
		public DataComparer(IDataReaderFactory createXDataReader, IDataReaderFactory createYDataReader)
		{
			CreateXDataReader = createXDataReader;
			CreateYDataReader = createYDataReader;
		}

		private IDataReaderFactory CreateXDataReader { get; }
		private IDataReaderFactory CreateYDataReader { get; }

		/// <summary>
		/// Runs each comparison in turn; cancellation is checked between comparisons here and
		/// between rows inside.
		/// </summary>
		public void Compare(IEnumerable<DataComparable> dataComparables, DataCompareOptions options = null, Action<string> progressReporter = null, Action<DataComparison> onNewDataComparison = null, Action<DataComparison> onDataComparisonComplete = null, Action<DataRowDifference, DataComparison> onDataRowDifference = null, Func<bool> shouldCancel = null)
		{
			progressReporter = progressReporter ?? delegate (string s) { };
			shouldCancel = shouldCancel ?? delegate () { return false; };
			options = options ?? new DataCompareOptions();

			var executedSql = new List<Tuple<string, string>>(); // (X command, Y command) per comparison

			foreach (var c in dataComparables)
			{
				if (shouldCancel())
				{
					break;
				}

				progressReporter("Comparing  " + (c.XObject?.Name ?? c.YObject?.Name));

				DataReaderInfo xDataReaderInfo = null;
				try
				{
					// A non-empty CSV path replaces the database reader for that side; the
					// relation objects are still used for naming.
					xDataReaderInfo = string.IsNullOrEmpty(c.XCsvFilePath)
						? CreateXDataReader.Create(c.XObject, c.XSortColumns, c.ExcludeColumns)
						: OpenCsvReader(c.XCsvFilePath, c.XCsvDelimiter, c.XCsvHasHeader, c.XSortColumns, c.ExcludeColumns);
					var yDataReaderInfo = string.IsNullOrEmpty(c.YCsvFilePath)
						? CreateYDataReader.Create(c.YObject, c.YSortColumns, c.ExcludeColumns)
						: OpenCsvReader(c.YCsvFilePath, c.YCsvDelimiter, c.YCsvHasHeader, c.YSortColumns, c.ExcludeColumns);

					executedSql.Add(new Tuple<string, string>(xDataReaderInfo.Command, yDataReaderInfo.Command));

					using (xDataReaderInfo.DataReader)
					using (yDataReaderInfo.DataReader)
					{
						// Key lists are paired by position, so Y needs at least as many sort
						// columns as X.
						Compare(xDataReaderInfo, yDataReaderInfo, c.XObject, c.XSortColumns.Cast<IColumnName>().ToList(), c.YObject, c.YSortColumns.Cast<IColumnName>().ToList(), shouldCancel, onNewDataComparison, onDataComparisonComplete, onDataRowDifference, c.ExcludeColumns, c.SourceType, options.MaxRowDifferencesPerTable);
					}
				}
				catch (Exception ex)
				{
					xDataReaderInfo?.DataReader?.Dispose(); // the X reader stays open on its connection when Y fails
					//ignore missing table errors, but not other exceptions
					if (!ex.Message.Contains("does not exist"))
					{
						var dialect = c.XObject?.Name ?? c.YObject?.Name ?? "(unknown)";
						var sql = executedSql.Count > 0 ? executedSql[executedSql.Count - 1].Item1 + Environment.NewLine + executedSql[executedSql.Count - 1].Item2 : string.Empty;
						throw new Exception($"Comparing '{dialect}' failed: {ex.Message}{Environment.NewLine}{sql}", ex);
					}
				}
			}
		}

		/// <summary>
		/// Merge join over two streams that must both be sorted ascending by the key columns as
		/// CompareKeys orders them; otherwise matching rows show up as only in X and only in Y.
		/// </summary>
		public void Compare(DataReaderInfo xDataReaderInfo, DataReaderInfo yDataReaderInfo, IRelation xObject, IList<IColumnName> xKeyColumns, IRelation yObject, IList<IColumnName> yKeyColumns, Func<bool> shouldCancel, Action<DataComparison> onNewDataComparison = null, Action<DataComparison> onDataComparisonComplete = null, Action<DataRowDifference, DataComparison> onDataRowDifference = null, IList<string> excludeColumns = null, string sourceType = "table", int maxRowDifferences = 0)
		{
			onDataRowDifference = onDataRowDifference ?? delegate (DataRowDifference d, DataComparison r) { };
			onDataComparisonComplete = onDataComparisonComplete ?? delegate (DataComparison d) { };
			onNewDataComparison = onNewDataComparison ?? delegate (DataComparison d) { };
			excludeColumns = excludeColumns ?? new List<string>(); // Default to an empty list if null

			var xReader = xDataReaderInfo.DataReader;
			var yReader = yDataReaderInfo.DataReader;

			// Summarize differences between columns present in both tables, excluding the ignored ones
			var xColumnList = xDataReaderInfo.SelectColumns.Select(c => StripQuotes(c.Name));
			var yColumnList = yDataReaderInfo.SelectColumns.Select(c => StripQuotes(c.Name));
			// Only columns on both sides, matched without surrounding quotes and ignoring case,
			// are compared; a column on one side only never produces a difference.
			var inBothTables = xColumnList.Intersect(yColumnList, System.StringComparer.OrdinalIgnoreCase).Where(n => !excludeColumns.Contains(n, System.StringComparer.OrdinalIgnoreCase)).ToList();

			// Create ComparisonObjectType from sourceType
			var comparisonObjectType = sourceType == "view"
				? ComparisonObjectType.View
				: ComparisonObjectType.Table;

			var dataComparison = new DataComparison
			{
				XObject = xObject,
				YObject = yObject,
				ComparisonObjectType = comparisonObjectType,
				DataDiffStatus = DataDiffStatus.Identical,
				XSelectStatement = xDataReaderInfo.Command,
				YSelectStatement = yDataReaderInfo.Command,
				XSelectColumns = xDataReaderInfo.SelectColumns,
				XSortColumns = xDataReaderInfo.SortColumns,
				YSelectColumns = yDataReaderInfo.SelectColumns,
				YSortColumns = yDataReaderInfo.SortColumns,
				Statistics = new DataDiffStatistics(),
				PairedColumns = inBothTables.Select(p => new PairedColumn
				{
					XColumn = xDataReaderInfo.SelectColumns.First(x => StripQuotes(x.Name).Equals(p, StringComparison.OrdinalIgnoreCase)),
					YColumn = yDataReaderInfo.SelectColumns.First(y => StripQuotes(y.Name).Equals(p, StringComparison.OrdinalIgnoreCase))
				}).ToList()
			};

			onNewDataComparison(dataComparison);

			// Handle advancing the cursor (only advance the reader that corresponds to the cursor which has been iterated)
			bool xExists = xReader.Read(), yExists = yReader.Read();
			bool needToReadX = true, needToReadY = true;

			long differencesEmitted = 0;

			// Cancelling stops mid-stream without setting DiffLimitExceeded, yet the completion
			// callback still fires.
			while ((xExists || yExists) && !shouldCancel())
			{
				var diff = new DataRowDifference();

				needToReadX = true;
				needToReadY = true;

				// Y is exhausted, so every remaining X row is only in X.
				if (xExists && !yExists)
				{
					foreach (var columnName in inBothTables)
					{
						diff.ColumnDifferences.Add(new DataColumnDifference
						{
							DataDiffStatus = DataDiffStatus.OnlyInX,
							XValue = xReader[columnName],
							YValue = null
						});
					}
					diff.DataDiffStatus = DataDiffStatus.OnlyInX;
					dataComparison.Statistics.OnlyInX++;
				}
				else if (yExists && !xExists)
				{
					// found row x does not have, mark as y's and add it
					foreach (var columnName in inBothTables)
					{
						diff.ColumnDifferences.Add(new DataColumnDifference
						{
							DataDiffStatus = DataDiffStatus.OnlyInY,
							XValue = null,
							YValue = yReader[columnName]
						});
					}
					diff.DataDiffStatus = DataDiffStatus.OnlyInY;
					dataComparison.Statistics.OnlyInY++;
				}
				else
				{
					// Compare cursors, return -1 if a < b, 0 if equal and / or 1 if a > b
					var keyComparison = 0;
					for (var i = 0; i < xKeyColumns.Count && keyComparison == 0; i++)
					{
						var aValue = xExists ? xReader[xKeyColumns[i].Name] : null;
						var bValue = yExists ? yReader[yKeyColumns[i].Name] : null;
						keyComparison = CompareKeys(aValue, bValue);
					}

					// X's key is greater, so this Y row has no match; X is held and compared
					// against the next Y row.
					if (keyComparison > 0)
					{
						diff.DataDiffStatus = DataDiffStatus.OnlyInY;
						dataComparison.Statistics.OnlyInY++;
						foreach (var columnName in inBothTables)
						{
							diff.ColumnDifferences.Add(new DataColumnDifference
							{
								DataDiffStatus = DataDiffStatus.OnlyInY,
								XValue = null,
								YValue = yReader[columnName]
							});
						}
						needToReadX = false;
					}
					else if (keyComparison < 0)
					{
						// Y's key is greater, so this X row has no match; Y is held.
						diff.DataDiffStatus = DataDiffStatus.OnlyInX;
						dataComparison.Statistics.OnlyInX++;
						foreach (var columnName in inBothTables)
						{
							diff.ColumnDifferences.Add(new DataColumnDifference
							{
								DataDiffStatus = DataDiffStatus.OnlyInX,
								XValue = xReader[columnName]
							});
						}
						needToReadY = false;
					}
					else // column values were equal, compare data
					{
						foreach (var columnName in inBothTables)
						{
							diff.ColumnDifferences.Add(new DataColumnDifference
							{
								DataDiffStatus = xReader[columnName].Equals(yReader[columnName])
									|| (xReader[columnName].GetType() != yReader[columnName].GetType() && CompareKeys(xReader[columnName], yReader[columnName]) == 0)
									? DataDiffStatus.Identical : DataDiffStatus.Different,
								XValue = xReader[columnName],
								YValue = yReader[columnName]
							});
						}

						diff.DataDiffStatus = diff.ColumnDifferences.All(c => c.DataDiffStatus == DataDiffStatus.Identical) ? DataDiffStatus.Identical : DataDiffStatus.Different;
						if (diff.DataDiffStatus == DataDiffStatus.Identical)
						{
							dataComparison.Statistics.Identical++;
						}
						else
						{
							dataComparison.Statistics.Different++;
						}
					}
				}

				//if at least one difference was not identical, the overall comparison has differences
				if (dataComparison.DataDiffStatus != diff.DataDiffStatus)
				{
					dataComparison.DataDiffStatus = DataDiffStatus.Different;
				}

				onDataRowDifference(diff, dataComparison);

				// Bound the retained diff stream for badly diverged tables: after N differences the rest of the
				// stream is dropped (statistics above still count only what was retained; the limit flag tells
				// the reports/UI the listing is partial). 0 = unlimited.
				if (diff.DataDiffStatus != DataDiffStatus.Identical && maxRowDifferences > 0
					&& ++differencesEmitted >= maxRowDifferences)
				{
					dataComparison.DiffLimitExceeded = true;
					break;
				}

				// A held reader keeps its current row for the next pass.
				if (needToReadX)
				{
					xExists = xReader.Read();
				}
				if (needToReadY)
				{
					yExists = yReader.Read();
				}
			}

			onDataComparisonComplete(dataComparison);
		}

		// CSV files are read through the same IDataReader interface as database readers.
		private static DataReaderInfo OpenCsvReader(string filePath, string delimiter, bool hasHeader, IList<ColumnName> sortColumns, IList<string> excludeColumns)
		{
			var csvSource = new CsvDataSource(filePath, delimiter ?? ",", hasHeader);
			var options = new DataReadOptions
			{
				KeyColumns = sortColumns.Select(c => c.Name).ToList(),
				ExcludeColumns = (excludeColumns ?? new List<string>()).ToList()
			};
			var sourceInfo = csvSource.OpenReader(options);
			return new DataReaderInfo
			{
				DataReader = sourceInfo.Reader,
				SelectColumns = sourceInfo.Columns.Select(c => new ColumnInfo { Name = c.Name, DataType = c.DataType }).ToList(),
				SortColumns = options.KeyColumns,
				Command = "CSV:" + filePath
			};
		}

		/// <summary>
		/// Type-aware ordering for the comparison cursors; mirrors the server ORDER BY (COLLATE "C", NULLS FIRST)
		/// so NULL keys and numeric/date keys order and pair correctly.
		/// </summary>
		private static int CompareKeys(object x, object y)
		{
			// NULL and DBNull sort before any value, and two NULLs compare equal.
			var xIsNull = x == null || x is DBNull;
			var yIsNull = y == null || y is DBNull;
			if (xIsNull || yIsNull)
			{
				if (xIsNull != yIsNull)
				{
					return xIsNull ? -1 : 1;
				}
				return 0;
			}
			if (x is string xs && y is string ys)
			{
				return string.CompareOrdinal(xs, ys);
			}
			if (x is IComparable comparable && x.GetType() == y.GetType())
			{
				return comparable.CompareTo(y);
			}
			// Mixed types compare numerically when both convert, e.g. int 9 vs string "10" gives
			// -1; otherwise by invariant text.
			if (x.GetType() != y.GetType())
			{
				if (TryGetDecimal(x, out var xd) && TryGetDecimal(y, out var yd))
				{
					return xd.CompareTo(yd);
				}
				return string.CompareOrdinal(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture));
			}
			// Same-typed values that are not IComparable all compare equal.
			return 0;
		}

		/// <summary>
		/// Accepts strings that parse invariantly and the numeric TypeCodes SByte through Decimal;
		/// bool, char and dates are rejected.
		/// </summary>
		private static bool TryGetDecimal(object value, out decimal result)
		{
			result = 0;
			if (value is string s)
			{
				return decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			}
			var code = Type.GetTypeCode(value.GetType());
			if (code < TypeCode.SByte || code > TypeCode.Decimal)
			{
				return false;
			}
			try
			{
				result = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
				return true;
			}
			catch (OverflowException)
			{
				return false;
			}
		}

		/// <summary>
		/// "\"Id\"" becomes "Id"; null becomes empty; a lone quote character is left as is.
		/// </summary>
		private static string StripQuotes(string s)
		{
			if (s != null && s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
			{
				return s.Substring(1, s.Length - 2);
			}
			return s ?? string.Empty;
		}
	}
}
