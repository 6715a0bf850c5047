/*
 * Writes comparison reports in csv, html, json, md and xlsx and reads each back with its own
 * parser to check which objects, statuses, property changes and SQL it holds. Most tests share one
 * project comparison of schema app, created lazily and cached for the process; Report posts the
 * report options for a comparison and returns the written path. One test makes an ad-hoc
 * comparison and shows that a report into a folder that does not exist throws and creates no
 * folder. A data comparison test checks the json export's rows and values and the same
 * missing-folder error for csv.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using WebApplication1.Stdio;
using Xunit;

namespace Tests;

// Comparison reports (POST /api/comparisons/{id}/report), one test a format, each read back from the file written.
// Same class as BackendTests (settings come from environment variables). The reports are built from the stored
// comparison, so one project comparison serves them all.
public partial class BackendTests
{
    // Of schema app: customer and orders Different, names and orders_customer Only in X, legacy Only in Y.
    private static readonly Lazy<Task<(StdioDispatcher D, int Cid)>> s_ReportComparison = new(async () =>
    {
        // Both databases are disposed as soon as the factory returns, so every report is built
        // from what the comparison stored.
        using var x = new PgTestDatabase(XSql);
        using var y = new PgTestDatabase(YSql);
        var d = Start(NewFolder(), "active");
        int xc = await AddConnection(d, x.Name), yc = await AddConnection(d, y.Name);
        var project = await Call(d, "POST", "/api/projects", new
        {
            name = "p", xConnectionId = xc, yConnectionId = yc, xDatabaseToCompare = x.Name, yDatabaseToCompare = y.Name,
            xSchemaToCompare = "app", ySchemaToCompare = "app",
        });
        // The compare call answers with the task id in "message" and the new comparison's id in
        // "comparisonId".
        var started = await Call(d, "GET", $"/api/projects/{(int)project["projectId"]}/compare");
        Assert.True((bool)(await WaitTask(d, (string)started["message"]))["isComplete"]);
        // Lazy keeps this task, so every test awaiting Value gets the same dispatcher and
        // comparison id.
        return (d, (int)started["comparisonId"]);
    });

    // Writes the report and returns the file; by default with the Different and Only in Y objects.
    private static async Task<string> Report(string format, bool sql = false, bool onlyInX = false, bool onlyInY = true,
        string folder = null, (StdioDispatcher, int)? comparison = null)
    {
        // A comparison passed in replaces the shared one, so a test can report on a comparison of
        // its own.
        var (d, cid) = comparison ?? await s_ReportComparison.Value;
        // With no folder a new one is used; passing a folder path that does not exist lets a test
        // check the error.
        var file = Path.Combine(folder ?? NewFolder(), "report." + format);
        // Identical and Different are always included; one flag turns create SQL and change SQL on
        // or off together.
        await Call(d, "POST", $"/api/comparisons/{cid}/report", new
        {
            filename = file, format, includeIdentical = true, includeDifferent = true, includeOnlyInX = onlyInX,
            includeOnlyInY = onlyInY, includeCreateSQL = sql, includeChangeSQL = sql,
        });
        return file;
    }

    [Fact]
    public async Task Report_Csv_WithAndWithoutSql_OnlyTheChosenKinds()
    {
        // Dynamic records take the CSV header names as member names, so r.ObjectName and
        // r.ChangeSql read columns by header.
        static List<dynamic> Read(string file)
        {
            using var reader = new CsvReader(new StreamReader(file), new CsvConfiguration(CultureInfo.InvariantCulture));
            return reader.GetRecords<dynamic>().ToList();
        }
        // Defaults include Only in Y but not Only in X, so names and orders_customer are left out;
        // Order() makes the check independent of row order.
        var rows = Read(await Report("csv", sql: true));
        Assert.Equal(new[] { "customer|Different", "legacy|Only in Y", "orders|Different" },
            rows.Select(r => r.ObjectName + "|" + r.Status).Order());
        var customer = rows.Single(r => r.ObjectName == "customer");
        Assert.Contains("email text", (string)customer.XCreateSql);
        Assert.Contains("name character varying(50)", (string)customer.YCreateSql);
        Assert.Contains("DROP COLUMN email", (string)customer.ChangeSql);   // the CSV's change SQL deploys to X
        // legacy exists only in Y, so change SQL that deploys to X creates it.
        Assert.Contains("CREATE TABLE app.legacy", (string)rows.Single(r => r.ObjectName == "legacy").ChangeSql);

        // The kinds are flipped and SQL is off: the four Different and Only in X objects remain.
        rows = Read(await Report("csv", onlyInX: true, onlyInY: false));
        Assert.Equal(new[] { "customer", "names", "orders", "orders_customer" }, rows.Select(r => (string)r.ObjectName).Order());
        // The three SQL columns concatenate to an empty string only if each one is empty.
        Assert.All(rows, r => Assert.Equal("", r.XCreateSql + r.YCreateSql + r.ChangeSql));
    }

    [Fact]
    public async Task Report_Html_WithAndWithoutSql_OnlyTheChosenKinds()
    {
        var html = File.ReadAllText(await Report("html", sql: true, onlyInX: true, onlyInY: false));
        Assert.Contains("data-name=\"names\" data-status=\"Only in X\"", html);
        Assert.DoesNotContain("data-name=\"legacy\"", html);
        // A property change is written as an indented row: property, X value, Y value.
        Assert.Contains("<td class=\"indent\">DataType</td><td>text</td><td>character varying</td>", html);
        Assert.Contains("<summary>Change SQL</summary><pre>", html);
        Assert.Contains("ADD COLUMN email text", html);                    // the HTML's change SQL deploys to Y
        Assert.Contains("<summary>Source SQL</summary><pre>CREATE VIEW app.names", html);

        // Defaults: no SQL, so no <pre> block appears anywhere.
        html = File.ReadAllText(await Report("html"));
        Assert.Contains("data-name=\"legacy\" data-status=\"Only in Y\"", html);
        Assert.Contains(">DataType</td>", html);
        Assert.DoesNotContain("<pre>", html);
    }

    [Fact]
    public async Task Report_Json_StatusesCountsAndChanges()
    {
        var json = JObject.Parse(File.ReadAllText(await Report("json")));
        Assert.Equal(new[] { "customer", "legacy", "orders" }, json["objects"].Select(o => (string)o["name"]).Order());
        // Only in X was not included, so its summary count is 0 even though names and
        // orders_customer exist only in X.
        Assert.Equal(2, (int)json["summary"]["different"]);
        Assert.Equal(0, (int)json["summary"]["onlyInX"]);
        var customer = json["objects"].Single(o => (string)o["name"] == "customer");
        var name = customer["subObjects"].Single(s => (string)s["name"] == "name");
        Assert.Contains(name["changes"], c => (string)c["property"] == "DataType" && (string)c["source"] == "text"
            && (string)c["target"] == "character varying");
        var email = customer["subObjects"].Single(s => (string)s["name"] == "email");
        Assert.Equal("Only in X", (string)email["status"]);
        Assert.DoesNotContain(customer["subObjects"], s => (string)s["name"] == "id");   // identical
        // legacy has no property changes, so its changes are written as null.
        Assert.Equal(JTokenType.Null, json["objects"].Single(o => (string)o["name"] == "legacy")["changes"].Type);
    }

    [Fact]
    public async Task Report_Markdown_StatusesAndChanges()
    {
        // File.ReadAllLines gives an array, so Contains below matches whole lines exactly.
        var md = File.ReadAllLines(await Report("md", onlyInX: true, onlyInY: false));
        Assert.Contains("| View | app | names | Only in X |", md);
        Assert.Contains("| Different | 2 |", md);
        Assert.DoesNotContain(md, l => l.Contains("legacy"));
        Assert.Contains("### Table app.customer", md);
        Assert.Contains("| Column: name | DataType | text | character varying |", md);
        // A sub-object that differs only by existence gets "(status)" in the property column and
        // an empty last cell.
        Assert.Contains("| Column: email | (status) | Only in X | |", md);
        Assert.Contains("| Foreign key constraint: orders_customer_id_fkey | (status) | Only in X | |", md);
    }

    [Fact]
    public async Task Report_Xlsx_ReadsBackWithItsSheets()
    {
        using var package = new ExcelPackage(new FileInfo(await Report("xlsx")));
        var sheets = package.Workbook.Worksheets;
        Assert.Equal(new[] { "Summary", "By Object Type", "Differences", "Property Changes" }, sheets.Select(s => s.Name));
        // Row 9, column 2 of the Summary sheet holds the total: 2 Different plus 1 Only in Y gives
        // 3.
        Assert.Equal(3, Convert.ToInt32(sheets["Summary"].Cells[9, 2].Value));     // Total
        var differences = sheets["Differences"];
        // Data starts at row 2 under the header, so rows 2 to End.Row are End.Row - 1 rows; column
        // 3 is the name and column 4 the status.
        Assert.Equal(new[] { "customer|Different", "legacy|Only in Y", "orders|Different" },
            Enumerable.Range(2, differences.Dimension.End.Row - 1).Select(r => $"{differences.Cells[r, 3].Value}|{differences.Cells[r, 4].Value}").Order());
        var changes = sheets["Property Changes"];
        // Column 5 is the sub-object, 6 the property and 8 the Y value.
        Assert.Contains(Enumerable.Range(2, changes.Dimension.End.Row - 1), r =>
            (string)changes.Cells[r, 5].Value == "name" && (string)changes.Cells[r, 6].Value == "DataType" && (string)changes.Cells[r, 8].Value == "character varying");
    }

    [Fact]
    public async Task Report_OfAnAdHocComparison_AndToAFolderThatDoesNotExist()
    {
        using var x = new PgTestDatabase(XSql);
        using var y = new PgTestDatabase(YSql);
        var d = Start(NewFolder(), "active");
        int xc = await AddConnection(d, x.Name), yc = await AddConnection(d, y.Name);
        // An ad-hoc comparison answers with taskHref and comparisonResultId instead of the
        // project's message and comparisonId.
        var started = await Call(d, "POST", "/api/comparisons", new
        {
            xConnectionId = xc, xDatabase = x.Name, xSchema = "app", yConnectionId = yc, yDatabase = y.Name, ySchema = "app",
        });
        Assert.True((bool)(await WaitTask(d, (string)started["taskHref"]))["isComplete"]);
        int cid = (int)started["comparisonResultId"];

        var csv = File.ReadAllText(await Report("csv", sql: true, comparison: (d, cid)));
        Assert.Contains("DROP COLUMN email", csv);

        var missing = Path.Combine(NewFolder(), "missing");
        // The parent of the missing folder exists but the folder itself does not; the exception
        // passes through Call to the test.
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => Report("html", folder: missing, comparison: (d, cid)));
        // The failed report leaves no folder behind.
        Assert.False(Directory.Exists(missing));
    }
}

// A data comparison exported (POST /api/datacomparisons/{id}/export) as json; as csv to a folder that doesn't exist.
public partial class BackendDataTests
{
    [Fact]
    public async Task DataComparisonExport_Json_AndCsvToAFolderThatDoesNotExist()
    {
        using var x = new PgTestDatabase(Schema + XRows);
        using var y = new PgTestDatabase(Schema + YRows);
        var d = Start();
        var (id, _) = await Compare(d, await CreateProject(d, x, y));

        // A fresh temporary folder, so the missing folder below can sit inside one that exists.
        var file = Path.Combine(Directory.CreateTempSubdirectory("pgc_export_").FullName, "export.json");
        await Call(d, "POST", $"/api/datacomparisons/{id}/export", new { filename = file, format = "json" });
        // The export is a top-level array of tables with PascalCase keys, unlike the camelCase
        // keys of the comparison reports.
        var tables = JArray.Parse(File.ReadAllText(file));
        var item = tables.Single(t => (string)t["Table"] == "item");
        Assert.Equal("shop", (string)item["Schema"]);
        var changed = item["Rows"].Single(r => (string)r["Status"] == "Different");
        // The values are compared as decimals, 3 in X and 3.5 in Y.
        Assert.Contains(changed["Columns"], c => (string)c["Column"] == "price" && (decimal)c["XValue"] == 3m && (decimal)c["YValue"] == 3.5m);
        // A row found only in Y carries its values under YValue; its first column holds 5.
        Assert.Contains(item["Rows"], r => (string)r["Status"] == "Only in Y" && (int)r["Columns"][0]["YValue"] == 5);
        var tag = tables.Single(t => (string)t["Table"] == "tag");
        Assert.Contains(tag["Rows"], r => (string)r["Status"] == "Only in Y" && (string)r["Columns"][0]["YValue"] == "c");

        var missing = Path.Combine(Path.GetDirectoryName(file), "missing", "export.csv");
        // Called on the dispatcher directly with a JToken body, so the thrown exception reaches
        // Assert.ThrowsAsync.
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() =>
            d.DispatchAsync("POST", $"/api/datacomparisons/{id}/export", [], JToken.FromObject(new { filename = missing, format = "csv" })));
    }
}
