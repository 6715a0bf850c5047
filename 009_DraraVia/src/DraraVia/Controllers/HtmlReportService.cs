/*
 * Builds one self-contained HTML report from schema comparison records and writes it to a file.
 * WriteHtml first counts records by status for the summary cards and the per-type table. It then
 * emits one table row per record, and for non-identical records an optional detail row holding
 * property differences from AppendDiffRows, a creation script for each side from GetCreateScript,
 * and a change script. The three injected script services are used only while building those
 * detail rows. Script embedded in the page filters and sorts the object table in the browser, and
 * it depends on each detail row sitting directly after its object row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ScriptPlanning;
using Scripting.Formatting;
using Scripting.Statements.Create.Table;
using DraraVia.Models;
using DraraVia.Services;

namespace DraraVia.Controllers
{
    /// <summary>
    /// Holds no state beyond the three services given to the constructor, so separate WriteHtml
    /// calls do not affect each other.
    /// </summary>
    public class HtmlReportService
    {
        public HtmlReportService(ICreateScriptCreator createScriptCreator, IScriptFormatter scriptFormatter, IChangeScriptCreator changeScriptCreator)
        {
            CreateScriptCreator = createScriptCreator;
            ScriptFormatter = scriptFormatter;
            ChangeScriptCreator = changeScriptCreator;
        }

        private ICreateScriptCreator CreateScriptCreator { get; }
        private IScriptFormatter ScriptFormatter { get; }
        private IChangeScriptCreator ChangeScriptCreator { get; }

        /// <summary>
        /// Status matching is by exact string against the four literals "Identical", "Different",
        /// "Only in X" and "Only in Y", both here and in the page script. includeCreateSql and
        /// includeChangeSql only control which SQL blocks go into detail rows.
        /// </summary>
        public void WriteHtml(string filename, IEnumerable<CsvWritingService.ReportRecord> records, ComparisonResult comparisonResult, ScriptingOptions scriptOptions, bool includeCreateSql = true, bool includeChangeSql = true)
        {
            // records is enumerated once into a list, so the counts, the type groups and the row
            // loop all work on the same sequence.
            var list = records.ToList();
            var total = list.Count;
            // Each count is a separate pass over the list. A record whose status is none of the
            // four strings adds to total only, so the four cards need not sum to it.
            var identical = list.Count(r => r.Status == "Identical");
            var different = list.Count(r => r.Status == "Different");
            var onlyInX = list.Count(r => r.Status == "Only in X");
            var onlyInY = list.Count(r => r.Status == "Only in Y");

            // Type group rows for summary table
            var typeGroupRows = string.Join("\n",
                list.GroupBy(r => r.ObjectType).OrderBy(g => g.Key)
                    .Select(g => new { Type = g.Key, Identical = g.Count(r => r.Status == "Identical"), Different = g.Count(r => r.Status == "Different"), OnlyInX = g.Count(r => r.Status == "Only in X"), OnlyInY = g.Count(r => r.Status == "Only in Y") })
                    .Select(t => $"<tr><td>{Escape(t.Type)}</td><td>{t.Identical}</td><td>{t.Different}</td><td>{t.OnlyInX}</td><td>{t.OnlyInY}</td></tr>"));

            // Object rows keep the input order of records, while the per-type summary above is
            // grouped and sorted by type name. For example, Table records with 2 Identical and 1
            // Different plus one View that is Only in Y give the summary rows Table 2/1/0/0 and
            // then View 0/0/0/1.
            var allRows = new StringBuilder();
            foreach (var record in list)
            {
                // An unrecognised status gets an empty class, so its row has no status colour.
                var statusClass = GetStatusCssClass(record.Status);
                // Falls back to the Y schema when X has none, as for an object that exists only in
                // the target. The value is escaped once and reused for both the attribute and the
                // cell.
                var schemaName = Escape(record.XSchemaName ?? record.YSchemaName);
                // The data-* attributes are what the page's search reads. The presence of
                // data-name is how the script tells object rows apart from detail rows.
                allRows.AppendLine($"<tr class=\"{statusClass}\" data-type=\"{Escape(record.ObjectType)}\" data-schema=\"{schemaName}\" data-name=\"{Escape(record.ObjectName)}\" data-status=\"{Escape(record.Status)}\">" +
                    $"<td>{Escape(record.ObjectType)}</td>" +
                    $"<td>{schemaName}</td>" +
                    $"<td>{Escape(record.ObjectName)}</td>" +
                    $"<td>{Escape(record.Status)}</td></tr>");

                // Identical records, and records without serialized comparison data, never get a
                // detail row.
                if (record.Status != "Identical" && record.SerializedComparison != null)
                {
                    // Deserializes with ComparisonModel.SerializationSettings. The JSON must
                    // produce a DTO, because dto is dereferenced on the next line without a null
                    // check.
                    var dto = Newtonsoft.Json.JsonConvert.DeserializeObject<DraraVia.Dto.ComparisonDto>(record.SerializedComparison, ComparisonModel.SerializationSettings);
                    var comparison = dto!.ToComparison();
                    var detailSb = new StringBuilder();

                    if (record.Status == "Different")
                    {
                        // The Changes block is added only when there is at least one difference or
                        // sub-comparison to list, so an empty table is never shown.
                        if (comparison.Differences.Any() || comparison.SubComparisons.Any())
                        {
                            detailSb.AppendLine("<details class=\"diff-details\"><summary>Changes</summary>");
                            detailSb.AppendLine("<table class=\"diff-table\"><thead><tr><th>Property</th><th>Source</th><th>Target</th></tr></thead><tbody>");
                            // Top-level differences are unindented, and every nested
                            // sub-comparison row is indented.
                            AppendDiffRows(detailSb, comparison, indented: false);
                            detailSb.AppendLine("</tbody></table></details>");
                        }
                    }

                    // A side with no object gets an empty script from GetCreateScript, and the
                    // whitespace checks below skip it. An object present on one side therefore
                    // shows only that side's SQL.
                    if (includeCreateSql)
                    {
                        var sourceScript = GetCreateScript(scriptOptions, comparison.XObject);
                        var targetScript = GetCreateScript(scriptOptions, comparison.YObject);
                        if (!string.IsNullOrWhiteSpace(sourceScript))
                            detailSb.AppendLine($"<details class=\"sql-details\"><summary>Source SQL</summary><pre>{Escape(sourceScript)}</pre></details>");
                        if (!string.IsNullOrWhiteSpace(targetScript))
                            detailSb.AppendLine($"<details class=\"sql-details\"><summary>Target SQL</summary><pre>{Escape(targetScript)}</pre></details>");
                    }

                    // The change script is built only for Different records. It is built as a
                    // deployment onto Y with an empty dependency list.
                    if (includeChangeSql && record.Status == "Different")
                    {
                        // Any exception while building or formatting the change script is caught,
                        // and only the Change SQL block is left out. The rest of that record and
                        // the report are still written.
                        try
                        {
                            var changePlan = ChangeScriptCreator.CreateChangeScript(
                                comparison,
                                ScriptingDirection.DeployingToY,
                                new List<Catalogs.PgDepend>(),
                                scriptOptions);
                            var changeScript = ScriptFormatter.Format(changePlan).ScriptText();
                            if (!string.IsNullOrWhiteSpace(changeScript))
                                detailSb.AppendLine($"<details class=\"sql-details\"><summary>Change SQL</summary><pre>{Escape(changeScript)}</pre></details>");
                        }
                        catch { }
                    }

                    // A detail row is added only if at least one block was produced. Its single
                    // cell spans all four columns, and it is appended immediately after its object
                    // row, which applyFilters and sortTable in the page rely on.
                    if (detailSb.Length > 0)
                        allRows.AppendLine($"<tr class=\"detail-row\"><td colspan=\"4\">{detailSb}</td></tr>");
                }
            }

            // Null database names become empty strings, so the title and header still render.
            var x = Escape(comparisonResult.XDatabaseName ?? "");
            var y = Escape(comparisonResult.YDatabaseName ?? "");
            // The comparison time is converted to local time so it matches generatedAt, which is
            // taken from the local clock in the same format.
            var comparedAt = comparisonResult.CreatedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            var generatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // In this verbatim interpolated string, doubled braces are literal braces for CSS and
            // JavaScript and doubled quotes are literal quotes. {total} is baked into the "N of
            // total shown" text. Filter buttons start at half opacity, meaning no status is
            // selected, and with none selected every status shows. Search is a case-insensitive
            // substring match on name, type, schema and status. Clicking the same header again
            // reverses the sort. Sorting compares lower-cased cell text and moves each detail row
            // together with its object row.
            var html = $@"<!DOCTYPE html>
<html lang=""en"">
<head>
<meta charset=""UTF-8"">
<title>Comparison Report — {x} vs {y}</title>
<style>
  body {{ font-family: sans-serif; margin: 24px; color: #333; }}
  h1 {{ font-size: 1.4em; }}
  h2 {{ font-size: 1.1em; margin-top: 24px; }}
  .meta {{ color: #666; font-size: 0.9em; margin-bottom: 16px; }}
  .cards {{ display: flex; gap: 12px; margin-bottom: 24px; flex-wrap: wrap; }}
  .card {{ padding: 12px 20px; border-radius: 6px; color: #fff; min-width: 100px; text-align: center; }}
  .card-total {{ background: #607D8B; }}
  .card-identical {{ background: #9E9E9E; }}
  .card-different {{ background: #FF8F00; }}
  .card-only-x {{ background: #1976D2; }}
  .card-only-y {{ background: #C62828; }}
  .card .count {{ font-size: 2em; font-weight: bold; }}
  .card .label {{ font-size: 0.8em; }}
  table {{ border-collapse: collapse; width: 100%; margin-top: 8px; }}
  th {{ background: #607D8B; color: #fff; padding: 8px 10px; text-align: left; }}
  td {{ padding: 6px 10px; border-bottom: 1px solid #ddd; vertical-align: top; }}
  tr.status-identical {{ background: #f5f5f5; }}
  tr.status-different {{ background: #fff8e1; }}
  tr.status-only-x {{ background: #e3f2fd; }}
  tr.status-only-y {{ background: #ffebee; }}
  tr.detail-row > td {{ background: #fafafa; padding: 4px 10px 12px 32px; border-bottom: 2px solid #e0e0e0; }}
  details {{ margin: 4px 0; }}
  summary {{ cursor: pointer; font-size: 0.85em; color: #555; padding: 4px 0; user-select: none; }}
  summary:hover {{ color: #1976D2; }}
  .diff-table {{ width: 100%; margin: 6px 0; font-size: 0.85em; border: 1px solid #e0e0e0; }}
  .diff-table th {{ background: #e8eaf6; color: #333; padding: 4px 8px; font-weight: 600; }}
  .diff-table td {{ padding: 3px 8px; background: transparent; border-bottom: 1px solid #eee; }}
  .diff-table tr.sub-obj td {{ background: #f3f4fa; font-style: italic; border-top: 2px solid #ddd; padding: 4px 8px; }}
  .diff-table td.indent {{ padding-left: 20px; color: #555; }}
  pre {{ background: #f5f5f5; padding: 10px; font-size: 0.8em; overflow-x: auto; white-space: pre-wrap;
         margin: 4px 0; border-left: 3px solid #ccc; max-height: 300px; overflow-y: auto; }}
</style>
</head>
<body>
<h1>PostgresCompare Report</h1>
<div class=""meta"">
  <strong>Source:</strong> {x} &nbsp;&nbsp;
  <strong>Target:</strong> {y} &nbsp;&nbsp;
  <strong>Compared:</strong> {comparedAt} &nbsp;&nbsp;
  <strong>Generated:</strong> {generatedAt}
</div>
<h2>Summary</h2>
<div class=""cards"">
  <div class=""card card-total""><div class=""count"">{total}</div><div class=""label"">Total</div></div>
  <div class=""card card-identical""><div class=""count"">{identical}</div><div class=""label"">Identical</div></div>
  <div class=""card card-different""><div class=""count"">{different}</div><div class=""label"">Different</div></div>
  <div class=""card card-only-x""><div class=""count"">{onlyInX}</div><div class=""label"">Only in X</div></div>
  <div class=""card card-only-y""><div class=""count"">{onlyInY}</div><div class=""label"">Only in Y</div></div>
</div>
<h2>By Object Type</h2>
<table>
  <thead><tr><th>Object Type</th><th>Identical</th><th>Different</th><th>Only in X</th><th>Only in Y</th></tr></thead>
  <tbody>{typeGroupRows}</tbody>
</table>
<h2>All Objects</h2>
<div style=""margin-bottom:6px;display:flex;gap:6px;flex-wrap:wrap;align-items:center;"">
  <span style=""font-size:0.85em;color:#666;"">Filter:</span>
  <button onclick=""toggleStatus(this,'Identical')"" style=""background:#9E9E9E;color:#fff;border:none;padding:3px 12px;border-radius:12px;cursor:pointer;font-size:0.85em;opacity:0.5;"">Identical ({identical})</button>
  <button onclick=""toggleStatus(this,'Different')"" style=""background:#FF8F00;color:#fff;border:none;padding:3px 12px;border-radius:12px;cursor:pointer;font-size:0.85em;opacity:0.5;"">Different ({different})</button>
  <button onclick=""toggleStatus(this,'Only in X')"" style=""background:#1976D2;color:#fff;border:none;padding:3px 12px;border-radius:12px;cursor:pointer;font-size:0.85em;opacity:0.5;"">Only in X ({onlyInX})</button>
  <button onclick=""toggleStatus(this,'Only in Y')"" style=""background:#C62828;color:#fff;border:none;padding:3px 12px;border-radius:12px;cursor:pointer;font-size:0.85em;opacity:0.5;"">Only in Y ({onlyInY})</button>
</div>
<div style=""margin-bottom:8px;display:flex;gap:8px;align-items:center;"">
  <input id=""obj-search"" type=""text"" placeholder=""Search by name, type, schema or status..."" oninput=""applyFilters()"" style=""padding:5px 8px;border:1px solid #ccc;border-radius:4px;font-size:0.9em;width:320px;"">
  <span id=""obj-count"" style=""font-size:0.85em;color:#666;""></span>
</div>
<p style=""font-size:0.85em;color:#666"">Click any non-identical row to expand property changes and SQL.</p>
<table id=""obj-table"">
  <thead><tr>
    <th data-label=""Object Type"" onclick=""sortTable(0)"" style=""cursor:pointer;user-select:none;"">Object Type</th>
    <th data-label=""Schema"" onclick=""sortTable(1)"" style=""cursor:pointer;user-select:none;"">Schema</th>
    <th data-label=""Name"" onclick=""sortTable(2)"" style=""cursor:pointer;user-select:none;"">Name</th>
    <th data-label=""Status"" onclick=""sortTable(3)"" style=""cursor:pointer;user-select:none;"">Status</th>
  </tr></thead>
  <tbody>{allRows}</tbody>
</table>
<script>
(function() {{
  var activeStatuses = {{}};
  var sortCol = -1;
  var sortDir = 1;

  function applyFilters() {{
    var val = document.getElementById('obj-search').value.toLowerCase();
    var hasFilter = Object.keys(activeStatuses).length > 0;
    var rows = document.querySelectorAll('#obj-table tbody tr');
    var visible = 0;
    var i, row, next, show, st;
    for (i = 0; i < rows.length; i++) {{
      row = rows[i];
      if (row.getAttribute('data-name') !== null) {{
        st = row.getAttribute('data-status') || '';
        show = (!hasFilter || activeStatuses[st]) &&
               (!val ||
                (row.getAttribute('data-name') || '').toLowerCase().indexOf(val) >= 0 ||
                (row.getAttribute('data-type') || '').toLowerCase().indexOf(val) >= 0 ||
                (row.getAttribute('data-schema') || '').toLowerCase().indexOf(val) >= 0 ||
                st.toLowerCase().indexOf(val) >= 0);
        row.style.display = show ? '' : 'none';
        next = rows[i + 1];
        if (next && next.className.indexOf('detail-row') >= 0) {{
          next.style.display = show ? '' : 'none';
          i++;
        }}
        if (show) visible++;
      }}
    }}
    var countEl = document.getElementById('obj-count');
    countEl.textContent = (val || hasFilter) ? (visible + ' of {total} shown') : '';
  }}

  window.applyFilters = applyFilters;
  window.filterRows = applyFilters;

  window.toggleStatus = function(btn, status) {{
    if (activeStatuses[status]) {{
      delete activeStatuses[status];
      btn.style.opacity = '0.5';
    }} else {{
      activeStatuses[status] = true;
      btn.style.opacity = '1';
    }}
    applyFilters();
  }};

  window.sortTable = function(colIndex) {{
    if (sortCol === colIndex) {{ sortDir = -sortDir; }} else {{ sortCol = colIndex; sortDir = 1; }}
    var ths = document.querySelectorAll('#obj-table thead th');
    for (var j = 0; j < ths.length; j++) {{
      var lbl = ths[j].getAttribute('data-label') || '';
      ths[j].textContent = (j === colIndex) ? lbl + (sortDir === 1 ? ' \u25b2' : ' \u25bc') : lbl;
    }}
    var tbody = document.querySelector('#obj-table tbody');
    var allRows = Array.prototype.slice.call(tbody.querySelectorAll('tr'));
    var pairs = [];
    for (var i = 0; i < allRows.length; i++) {{
      var r = allRows[i];
      if (r.getAttribute('data-name') !== null) {{
        var nr = allRows[i + 1];
        if (nr && nr.className.indexOf('detail-row') >= 0) {{ pairs.push([r, nr]); i++; }}
        else {{ pairs.push([r, null]); }}
      }}
    }}
    pairs.sort(function(a, b) {{
      var av = a[0].cells[colIndex] ? a[0].cells[colIndex].textContent.toLowerCase() : '';
      var bv = b[0].cells[colIndex] ? b[0].cells[colIndex].textContent.toLowerCase() : '';
      return av < bv ? -sortDir : av > bv ? sortDir : 0;
    }});
    for (var k = 0; k < pairs.length; k++) {{
      tbody.appendChild(pairs[k][0]);
      if (pairs[k][1]) tbody.appendChild(pairs[k][1]);
    }}
  }};
}})();
</script>
</body>
</html>";
            // Creates the file or overwrites an existing one. The default encoding is UTF-8, which
            // matches the page's meta charset.
            System.IO.File.WriteAllText(filename, html);
        }

        /// <summary>
        /// Recursive. Each comparison writes its own property differences first, then a header row
        /// and the nested rows for each sub-comparison. For example, a table with one changed
        /// property and one changed column yields a property row, a column header row, and the
        /// column's indented property rows.
        /// </summary>
        private void AppendDiffRows(StringBuilder sb, Comparison.Comparison comparison, bool indented)
        {
            foreach (var diff in comparison.Differences)
            {
                // The same indent class is used at every nesting depth below the top, so deeper
                // levels are not indented further.
                var cls = indented ? " class=\"indent\"" : "";
                // Null property values render as empty cells, because Escape maps null to "".
                sb.AppendLine($"<tr><td{cls}>{Escape(diff.PropertyName)}</td><td>{Escape(diff.XValue?.ToString())}</td><td>{Escape(diff.YValue?.ToString())}</td></tr>");
            }
            foreach (var sub in comparison.SubComparisons)
            {
                // The header row spans all three columns and shows the sub-object's type, its name
                // and its status.
                sb.AppendLine($"<tr class=\"sub-obj\"><td colspan=\"3\">{Escape(sub.ComparisonObjectType.DisplayName)}: <strong>{Escape(sub.Name)}</strong> — {Escape(sub.Status().DisplayName)}</td></tr>");
                AppendDiffRows(sb, sub, indented: true);
            }
        }

        /// <summary>
        /// Returns an empty string for a missing object, which is what lets WriteHtml skip that
        /// side's SQL block.
        /// </summary>
        private string GetCreateScript(ScriptingOptions options, DatabaseObjects.INameable obj)
        {
            if (obj == null) return string.Empty;
            var plan = CreateScriptCreator.CreateChangeScript(options, obj);
            return ScriptFormatter.Format(plan);
        }

        /// <summary>
        /// Keys must match the status strings exactly. Anything else maps to an empty class.
        /// </summary>
        private static string GetStatusCssClass(string status) => status switch
        {
            "Identical" => "status-identical",
            "Different" => "status-different",
            "Only in X" => "status-only-x",
            "Only in Y" => "status-only-y",
            _ => ""
        };

        /// <summary>
        /// The &amp; is replaced first so the entities added afterwards are not escaped twice. For
        /// example, a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp; &amp;quot;c&amp;quot;. Null
        /// becomes an empty string.
        /// </summary>
        private static string Escape(string s) => s == null ? "" : s
            .Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
    }
}
