/*
 * Exposes a delimited text file as a data source. The constructor checks that the file exists and
 * stores the path, delimiter and header flag. OpenReader then builds a CsvDataReader over all
 * columns, together with a line-based row estimate and the column list filtered by the read
 * options. GetColumns and CountLines each open and close their own StreamReader. Columns are named
 * from the header record or as Column1..ColumnN, and every column is nullable text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper;
using CsvHelper.Configuration;
using DataCompare.Sources;

namespace DataCompare.Sources
{
	public class CsvDataSource : IDataSource, IDisposable
	{
		private readonly string _filePath;
		private readonly string _delimiter;
		private readonly bool _hasHeaderRow;

		public CsvDataSource(string filePath, string delimiter = ",", bool hasHeaderRow = true)
		{
			// The existence check happens only here; later reads reopen the file by path.
			if (!File.Exists(filePath))
				throw new FileNotFoundException("CSV file not found: " + filePath, filePath);

			_filePath = filePath;
			_delimiter = delimiter;
			_hasHeaderRow = hasHeaderRow;
		}

		public DataSourceType SourceType => DataSourceType.CsvFile;

		public string DisplayName => Path.GetFileName(_filePath);

		public SourceDataReaderInfo OpenReader(DataReadOptions options)
		{
			var allColumns = GetColumns();
			var reader = new CsvDataReader(_filePath, _delimiter, _hasHeaderRow, allColumns, options);
			// A header line plus three data lines counts 4, which is reported as 3 below.
			var estimate = CountLines(_filePath);

			// The reader gets every column plus the options, while Columns lists only the filtered
			// ones.
			return new SourceDataReaderInfo
			{
				Reader = reader,
				Columns = FilterColumns(allColumns, options),
				EstimatedRowCount = _hasHeaderRow ? estimate - 1 : estimate,
				UnderlyingResource = reader
			};
		}

		public List<ColumnInfo> GetColumns()
		{
			var config = new CsvConfiguration(CultureInfo.InvariantCulture)
			{
				Delimiter = _delimiter,
				HasHeaderRecord = _hasHeaderRow
			};

			using var reader = new StreamReader(_filePath);
			using var csv = new CsvReader(reader, config);

			var columns = new List<ColumnInfo>();

			if (_hasHeaderRow)
			{
				// CsvHelper needs Read before ReadHeader; a null HeaderRecord yields no columns.
				csv.Read();
				csv.ReadHeader();
				var headers = csv.HeaderRecord ?? Array.Empty<string>();
				for (int i = 0; i < headers.Length; i++)
				{
					columns.Add(new ColumnInfo
					{
						Name = headers[i],
						DataType = "text",
						ClrType = typeof(string),
						IsNullable = true,
						Ordinal = i
					});
				}
			}
			else
			{
				// Generate column names like Column1, Column2, etc. if no header
				// We need to see actual data to determine column count
				if (csv.Read())
				{
					// The first record fixes the count: "a,b,c" gives Column1..Column3.
					var colCount = csv.Parser.Count;
					for (int i = 0; i < colCount; i++)
					{
						columns.Add(new ColumnInfo
						{
							Name = $"Column{i + 1}",
							DataType = "text",
							ClrType = typeof(string),
							IsNullable = true,
							Ordinal = i
						});
					}
				}
			}

			return columns;
		}

		public List<SuggestedKey> GetSuggestedKeys()
		{
			// CSV files typically don't have primary keys, so return empty list
			return new List<SuggestedKey>();
		}

		/// <summary>
		/// Include is applied before exclude, both case-insensitive, so a name in both lists is
		/// dropped; an empty include list keeps every column.
		/// </summary>
		private List<ColumnInfo> FilterColumns(List<ColumnInfo> columns, DataReadOptions options)
		{
			var filtered = columns.ToList();

			if (options.IncludeColumns.Count > 0)
			{
				filtered = filtered.Where(c => options.IncludeColumns.Contains(c.Name, StringComparer.OrdinalIgnoreCase)).ToList();
			}

			if (options.ExcludeColumns.Count > 0)
			{
				filtered = filtered.Where(c => !options.ExcludeColumns.Contains(c.Name, StringComparer.OrdinalIgnoreCase)).ToList();
			}

			return filtered;
		}

		/// <summary>
		/// ReadLine counts physical lines, so quoted fields spanning lines raise the estimate.
		/// </summary>
		private static long CountLines(string filePath)
		{
			long count = 0;
			using (var reader = new StreamReader(filePath))
			{
				while (reader.ReadLine() != null) count++;
			}
			return count;
		}

		/// <summary>
		/// Nothing is held open between calls, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
