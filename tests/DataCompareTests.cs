/*
 * Compares table rows between live PostgreSQL databases, and between a CSV file and a table,
 * through DataComparer with one DataReaderFactory per side. ReadTables builds an ITable for each
 * ordinary table from the catalog, keyed by bare table name. Comparable pairs two tables sorted on
 * their primary key columns. Recorder hands its lists to the comparer as callbacks, so after Run
 * the tests can read which comparisons finished, their statistics and each differing row.
 */
using DataCompare;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using Xunit;

namespace Tests;

// Drives DataComparer the way 009's PgDataComparisonCreator (sequential path) does: one connection per side,
// DataReaderFactory over each, tables from the catalog, key columns from the primary key.
public class DataCompareTests
{
    private const string Schema = @"
CREATE SCHEMA shop;
CREATE TABLE shop.item (id integer PRIMARY KEY, name text, price numeric(10,2));
CREATE TABLE shop.tag (code text COLLATE ""und-x-icu"" PRIMARY KEY, label text);
";

    /// <summary>
    /// ToDictionary throws on a repeated table name, so these schemas must not hold two tables of
    /// one name in different schemas.
    /// </summary>
    private static Dictionary<string, ITable> ReadTables(PgTestDatabase database)
    {
        var catalog = ModelTests.ReadCatalog(database);
        return catalog.PgClassOrdinaryTables.Values
            .Select(t => new TableMaker().CreateTable(catalog.PgInheritances, catalog.PgOrdinaryTableAttributes,
                catalog.PgCheckConstraints, catalog.PgUniqueConstraints, catalog.PgFkConstraints,
                catalog.PgFkReferencedColumns, catalog.PgTablePartitions, t))
            .ToDictionary(t => t.Name);
    }

    /// <summary>
    /// Sort columns are the primary key columns in the constraint's order.
    /// </summary>
    private static List<ColumnName> Key(ITable table) =>
        table.PrimaryKeyConstraint.Columns.Select(c => new ColumnName { SchemaName = c.SchemaName, Name = c.Name }).ToList();

    private static DataComparable Comparable(ITable x, ITable y) =>
        new DataComparable { XObject = x, XSortColumns = Key(x), YObject = y, YSortColumns = Key(y), SourceType = "table" };

    private sealed class Recorder
    {
        public List<DataComparison> Started { get; } = new();
        public List<DataComparison> Completed { get; } = new();
        public List<(string Table, DataRowDifference Row)> Rows { get; } = new();

        public void Run(DataComparer comparer, IEnumerable<DataComparable> comparables) =>
            comparer.Compare(comparables, shouldCancel: () => false, progressReporter: _ => { },
                onNewDataComparison: Started.Add,
                onDataComparisonComplete: Completed.Add,
                onDataRowDifference: (r, c) => Rows.Add((c.Name, r)));

        /// <summary>
        /// Takes the first column difference's X value, or its Y value when X is null, as for a row
        /// only in Y; this is the key only because the key is the first column of every table used
        /// here. For the row only in Y with id 5, XValue is null and 5 is returned.
        /// </summary>
        public object[] Keys(string table, DataDiffStatus status) =>
            Rows.Where(r => r.Table == table && r.Row.DataDiffStatus == status)
                .Select(r => r.Row.ColumnDifferences[0].XValue ?? r.Row.ColumnDifferences[0].YValue).ToArray();
    }

    [Fact]
    public void ComparesTheRowsOfATableInTwoLiveDatabases()
    {
        using var x = new PgTestDatabase(Schema + @"
CREATE TABLE shop.gone (id integer PRIMARY KEY);
CREATE TABLE shop.num (id integer PRIMARY KEY); INSERT INTO shop.num VALUES (1), (2);
INSERT INTO shop.item VALUES (1, 'one', 1), (2, 'two', 2), (3, 'three', 3), (4, 'four', 4);
INSERT INTO shop.tag VALUES ('a', 'x'), ('B', 'x'), ('b', 'x'), ('Z', 'x'), ('ä', 'x');");
        using var y = new PgTestDatabase(Schema + @"
CREATE TABLE shop.num (id bigint PRIMARY KEY); INSERT INTO shop.num VALUES (1), (2);
INSERT INTO shop.item VALUES (2, 'two', 2), (3, 'three', 3.5), (4, 'four', 4), (5, 'five', 5);
INSERT INTO shop.tag VALUES ('a', 'x'), ('aa', 'x'), ('B', 'x'), ('b', 'y'), ('ä', 'x');");
        var xTables = ReadTables(x);
        var yTables = ReadTables(y);

        using var xConnection = x.Open();
        using var yConnection = y.Open();
        var recorder = new Recorder();
        // shop.gone is missing in Y: that table is skipped and the others are still compared.
        recorder.Run(new DataComparer(new DataReaderFactory(xConnection), new DataReaderFactory(yConnection)), new[]
        {
            Comparable(xTables["gone"], xTables["gone"]),
            Comparable(xTables["item"], yTables["item"]),
            Comparable(xTables["tag"], yTables["tag"]),
            Comparable(xTables["num"], yTables["num"]),
        });

        // Completed keeps the input order, and the skipped table gone never reaches it.
        Assert.Equal(new[] { "item", "tag", "num" }, recorder.Completed.Select(c => c.Name));
        var item = recorder.Completed[0];
        Assert.Equal(DataDiffStatus.Different, item.DataDiffStatus);
        Assert.Equal(Comparison.Comparers.Cluster.ComparisonObjectType.Table, item.ComparisonObjectType);
        // X holds ids 1 to 4 and Y holds 2 to 5. Id 1 is only in X, 5 only in Y, 3 has price 3
        // against 3.5, and 2 and 4 match, giving 1, 1, 1 and 2.
        Assert.Equal((1, 1, 1, 2), (item.Statistics.OnlyInX, item.Statistics.OnlyInY, item.Statistics.Different, item.Statistics.Identical));
        Assert.Equal(new object[] { 1 }, recorder.Keys("item", DataDiffStatus.OnlyInX));
        Assert.Equal(new object[] { 5 }, recorder.Keys("item", DataDiffStatus.OnlyInY));
        var changed = Assert.Single(recorder.Rows, r => r.Table == "item" && r.Row.DataDiffStatus == DataDiffStatus.Different).Row;
        Assert.Equal(new[] { DataDiffStatus.Identical, DataDiffStatus.Identical, DataDiffStatus.Different },
            changed.ColumnDifferences.Select(c => c.DataDiffStatus));
        // numeric(10,2) values come back as decimals with two places, 3.00 and 3.50.
        Assert.Equal((3.00m, 3.50m), ((decimal)changed.ColumnDifferences[2].XValue, (decimal)changed.ColumnDifferences[2].YValue));

        // Text keys pair in byte order whatever the collation (ICU here): 'B' < 'Z' < 'a' < 'aa' < 'b' < 'ä'.
        var tag = recorder.Completed[1];
        // Z is only in X, aa only in Y, b differs by label, and a, B and ä match, giving 1, 1, 1
        // and 3.
        Assert.Equal((1, 1, 1, 3), (tag.Statistics.OnlyInX, tag.Statistics.OnlyInY, tag.Statistics.Different, tag.Statistics.Identical));
        Assert.Equal(new object[] { "Z" }, recorder.Keys("tag", DataDiffStatus.OnlyInX));
        Assert.Equal(new object[] { "aa" }, recorder.Keys("tag", DataDiffStatus.OnlyInY));
        Assert.Equal(new object[] { "b" }, recorder.Keys("tag", DataDiffStatus.Different));

        // An integer key against a bigint one: the rows pair and their values are equal.
        var num = recorder.Completed[2];
        Assert.Equal((0, 0, 0, 2), (num.Statistics.OnlyInX, num.Statistics.OnlyInY, num.Statistics.Different, num.Statistics.Identical));
    }

    [Fact]
    public void ComparesACsvFileAgainstATable()
    {
        using var y = new PgTestDatabase(Schema + @"
INSERT INTO shop.tag VALUES ('a', 'x'), ('B', 'x'), ('b', 'y'), ('ä', 'x');");
        var tag = ReadTables(y)["tag"];
        var csv = Path.Combine(Path.GetTempPath(), "pgc_datacompare_" + Guid.NewGuid().ToString("N") + ".csv");
        // Semicolon-delimited with a header row. The rows are written out of key order, yet the
        // counts below still pair each one with its table row.
        File.WriteAllText(csv, "code;label\nb;x\nZ;x\nä;x\na;x\nB;x\n");
        try
        {
            using var connection = y.Open();
            var comparable = Comparable(tag, tag);
            comparable.XCsvFilePath = csv;
            comparable.XCsvDelimiter = ";";
            var recorder = new Recorder();
            // Both factories share one connection; the X side is read from the CSV file, which
            // shows as CSV: plus the path in place of a select statement.
            recorder.Run(new DataComparer(new DataReaderFactory(connection), new DataReaderFactory(connection)), new[] { comparable });

            var result = Assert.Single(recorder.Completed);
            Assert.Equal("CSV:" + csv, result.XSelectStatement);
            // Against the table rows a, B, b and ä, Z is only in the file, b has label x against
            // y, and a, B and ä match, giving 1, 0, 1 and 3.
            Assert.Equal((1, 0, 1, 3), (result.Statistics.OnlyInX, result.Statistics.OnlyInY, result.Statistics.Different, result.Statistics.Identical));
            Assert.Equal(new object[] { "Z" }, recorder.Keys("tag", DataDiffStatus.OnlyInX));
            Assert.Equal(new object[] { "b" }, recorder.Keys("tag", DataDiffStatus.Different));
        }
        finally
        {
            File.Delete(csv);
        }
    }
}
