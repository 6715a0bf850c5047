/*
 * Builds one documentation text for a loaded schema, in markdown or html. Generate reads tables,
 * views, materialized views, functions, sequences, enums and indexes from the schema source. It
 * then writes a summary of their counts, followed by one section for each kind that has objects,
 * sorted by schema and name. All output goes through Heading, Paragraph, Code and Table. These
 * append to one shared StringBuilder and pick markdown or html from the format fixed at
 * construction, html-encoding text in html mode. Generate clears the builder first, so an instance
 * can be reused, but calls must not overlap.
 */
using System.Net;
using System.Text;
using DatabaseObjects;
using GalteVel.Commands;

namespace GalteVel.Services;

/// <summary>
/// Writes documentation of a loaded schema (tables, views, materialized views, functions, sequences, enums,
/// indexes) as markdown or html, for the docs generate command.
/// </summary>
public class DocsGenerator
{
    private readonly DocsGenerateSettings _settings;
    private readonly bool _html;
    /// <summary>
    /// Shared by every helper, it holds only the output of the current Generate call.
    /// </summary>
    private readonly StringBuilder _sb = new();

    public DocsGenerator(DocsGenerateSettings settings)
    {
        _settings = settings;
        // Any format other than html, in any case, gives markdown.
        _html = settings.Format.Equals("html", StringComparison.OrdinalIgnoreCase);
    }

    public string Generate(LoadedSchema schema)
    {
        _sb.Clear();
        var source = schema.SchemaSource;
        // An empty schema setting gives null; otherwise names are split on commas and trimmed, so
        // "public, sales" becomes public and sales.
        var schemas = string.IsNullOrEmpty(_settings.Schema)
            ? null
            : _settings.Schema.Split(',').Select(s => s.Trim()).ToList();

        var title = _settings.Title ?? $"Database documentation: {schema.Name}";
        if (_html)
        {
            _sb.AppendLine("<!DOCTYPE html>");
            // Only html mode wraps the output in a page with a title and inline style; markdown
            // gets no preamble.
            _sb.AppendLine($"<html><head><meta charset=\"utf-8\"><title>{Enc(title)}</title>");
            _sb.AppendLine("<style>body{font-family:sans-serif;margin:2em}table{border-collapse:collapse}td,th{border:1px solid #ccc;padding:4px 8px}pre{background:#f6f8fa;padding:8px}</style>");
            _sb.AppendLine("</head><body>");
        }
        Heading(1, title);
        // The timestamp is in UTC and to the minute, so the text differs between runs even for an
        // unchanged schema.
        Paragraph($"Generated {DateTime.UtcNow:yyyy-MM-dd HH:mm} UTC from {schema.Name}.");

        // Each creator is turned into its object once here, so the counts and the later sections
        // work on the same lists.
        var tables = source.GetTables(schemas).Select(c => c.CreateObject()).ToList();
        var views = source.GetViews(schemas).Select(c => c.CreateObject()).ToList();
        var mviews = source.GetMaterializedViews(schemas).Select(c => c.CreateObject()).ToList();
        var functions = source.GetFunctions(schemas).Select(c => c.CreateObject()).ToList();
        var sequences = source.GetSequences(schemas).Select(c => c.CreateObject()).ToList();
        var enums = source.GetEnums(schemas).Select(c => c.CreateObject()).ToList();
        var indexes = source.GetIndexes(schemas).Select(c => c.CreateObject()).ToList();

        Heading(2, "Summary");
        // The summary always lists all seven kinds, with 0 for an empty kind, while the sections
        // below appear only for kinds that have objects.
        Table(new[] { "Object type", "Count" }, new[]
        {
            new[] { "Tables", tables.Count.ToString() },
            new[] { "Views", views.Count.ToString() },
            new[] { "Materialized views", mviews.Count.ToString() },
            new[] { "Functions", functions.Count.ToString() },
            new[] { "Sequences", sequences.Count.ToString() },
            new[] { "Enums", enums.Count.ToString() },
            new[] { "Indexes", indexes.Count.ToString() }
        });

        if (tables.Count > 0)
        {
            Heading(2, "Tables");
            foreach (var table in tables.OrderBy(t => t.SchemaName).ThenBy(t => t.Name))
            {
                Heading(3, $"{table.SchemaName}.{table.Name}");
                // Paragraph skips a missing or blank comment, so an object without one gets no
                // empty paragraph.
                Paragraph(table.Comment);
                // Columns follow their Position, not their name. Null defaults and comments show
                // as empty cells.
                Table(new[] { "Column", "Type", "Nullable", "Default", "Key", "Comment" },
                    table.Columns.OrderBy(c => c.Position).Select(c => new[]
                    {
                        c.Name, c.DataType, c.AllowsNull ? "yes" : "no", c.Default ?? "", c.IsPrimaryKey ? "PK" : "", c.Comment ?? ""
                    }));

                // Constraints are gathered in the order primary key, unique, foreign key, check,
                // and their table is written only when at least one exists.
                var constraints = new List<string[]>();
                if (table.PrimaryKeyConstraint != null)
                    constraints.Add(new[] { table.PrimaryKeyConstraint.Name, "PRIMARY KEY", $"({Names(table.PrimaryKeyConstraint.Columns)})" });
                constraints.AddRange(table.UniqueConstraints.Select(u => new[] { u.Name, "UNIQUE", $"({Names(u.Columns)})" }));
                constraints.AddRange(table.ForeignKeyConstraints.Select(f => new[]
                {
                    f.Name, "FOREIGN KEY", $"({Names(f.Columns)}) REFERENCES {f.ReferencedTableSchema}.{f.ReferencedTable} ({Names(f.ReferencedColumns)})"
                }));
                constraints.AddRange(table.CheckConstraints.Select(c => new[] { c.Name, "CHECK", c.Expression }));
                if (constraints.Count > 0)
                    Table(new[] { "Constraint", "Type", "Definition" }, constraints);

                if (_settings.IncludeDdl)
                    Code(TableDdl(table));
            }
        }

        if (views.Count > 0)
        {
            Heading(2, "Views");
            foreach (var view in views.OrderBy(v => v.SchemaName).ThenBy(v => v.Name))
            {
                Heading(3, $"{view.SchemaName}.{view.Name}");
                Paragraph(view.Comment);
                Table(new[] { "Column", "Type" }, view.Columns.OrderBy(c => c.Position).Select(c => new[] { c.Name, c.DataType }));
                if (_settings.IncludeDdl)
                    Code($"CREATE VIEW {view.SchemaName}.{view.Name} AS\n{view.Query}");
            }
        }

        if (mviews.Count > 0)
        {
            Heading(2, "Materialized views");
            foreach (var view in mviews.OrderBy(v => v.SchemaName).ThenBy(v => v.Name))
            {
                Heading(3, $"{view.SchemaName}.{view.Name}");
                Paragraph(view.Comment);
                // Materialized views get no column table, only their comment and, when asked,
                // their query.
                if (_settings.IncludeDdl)
                    Code($"CREATE MATERIALIZED VIEW {view.SchemaName}.{view.Name} AS\n{view.Query}");
            }
        }

        if (functions.Count > 0)
        {
            Heading(2, "Functions");
            // For a procedure, the Returns cell reads (procedure) instead of a return type.
            Table(new[] { "Function", "Returns", "Language", "Comment" },
                functions.OrderBy(f => f.SchemaName).ThenBy(f => f.Name).Select(f => new[]
                {
                    $"{f.SchemaName}.{f.Name}", f.Procedure ? "(procedure)" : f.ReturnType ?? "", f.Language ?? "", f.Comment ?? ""
                }));
            // With DDL on, each function gets its own heading. Code writes nothing for an empty
            // definition, leaving that heading alone.
            if (_settings.IncludeDdl)
            {
                foreach (var function in functions.OrderBy(f => f.SchemaName).ThenBy(f => f.Name))
                {
                    Heading(3, $"{function.SchemaName}.{function.Name}");
                    Code(function.Definition);
                }
            }
        }

        if (sequences.Count > 0)
        {
            Heading(2, "Sequences");
            // Owned by shows only the owning column's name, and is empty when there is none.
            Table(new[] { "Sequence", "Type", "Start", "Increment", "Owned by" },
                sequences.OrderBy(s => s.SchemaName).ThenBy(s => s.Name).Select(s => new[]
                {
                    $"{s.SchemaName}.{s.Name}", s.DataType ?? "", s.Start.ToString(), s.Increment.ToString(), s.OwnedByColumn?.Name ?? ""
                }));
        }

        if (enums.Count > 0)
        {
            Heading(2, "Enums");
            Table(new[] { "Enum", "Labels" },
                enums.OrderBy(e => e.SchemaName).ThenBy(e => e.Name).Select(e => new[]
                {
                    $"{e.SchemaName}.{e.Name}", string.Join(", ", e.Labels.Select(l => l.Name))
                }));
        }

        if (indexes.Count > 0)
        {
            Heading(2, "Indexes");
            // Indexes are sorted by schema, then table, then name, so the indexes of one table sit
            // together.
            Table(new[] { "Index", "Table", "Columns", "Unique", "Method" },
                indexes.OrderBy(i => i.SchemaName).ThenBy(i => i.TableName).ThenBy(i => i.Name).Select(i => new[]
                {
                    $"{i.SchemaName}.{i.Name}", i.TableName ?? "", Names(i.Columns), i.IsUnique ? "yes" : "no", i.AccessMethod ?? ""
                }));
        }

        if (_html)
            _sb.AppendLine("</body></html>");

        return _sb.ToString();
    }

    /// <summary>
    /// Lists the columns of keys and indexes. An expression column shows its expression, so id and
    /// lower(email) give "id, lower(email)".
    /// </summary>
    private static string Names(IEnumerable<IColumnName> columns) =>
        string.Join(", ", columns.Select(c => c.IsExpression ? c.Expression : c.Name));

    /// <summary>
    /// Builds a CREATE TABLE text from the columns in Position order, then the primary key, unique
    /// and check constraints. Each goes on its own indented line, and the lines are joined by comma
    /// and newline. For table s.t with a int nullable and b text not null, with no defaults, it
    /// gives CREATE TABLE s.t ( then "    a int," and "    b text NOT NULL" then ");". An empty
    /// default adds no DEFAULT clause.
    /// </summary>
    private static string TableDdl(ITable table)
    {
        var lines = table.Columns.OrderBy(c => c.Position).Select(c =>
            $"    {c.Name} {c.DataType}{(c.AllowsNull ? "" : " NOT NULL")}{(string.IsNullOrEmpty(c.Default) ? "" : " DEFAULT " + c.Default)}").ToList();
        if (table.PrimaryKeyConstraint != null)
            lines.Add($"    CONSTRAINT {table.PrimaryKeyConstraint.Name} PRIMARY KEY ({Names(table.PrimaryKeyConstraint.Columns)})");
        lines.AddRange(table.UniqueConstraints.Select(u => $"    CONSTRAINT {u.Name} UNIQUE ({Names(u.Columns)})"));
        lines.AddRange(table.CheckConstraints.Select(c => $"    CONSTRAINT {c.Name} CHECK {c.Expression}"));
        return $"CREATE TABLE {table.SchemaName}.{table.Name} (\n{string.Join(",\n", lines)}\n);";
    }

    /// <summary>
    /// In markdown this writes a blank line, the hashes for the level (3 gives ###), the text
    /// unescaped and another blank line; in html, an encoded h element.
    /// </summary>
    private void Heading(int level, string text)
    {
        if (_html)
            _sb.AppendLine($"<h{level}>{Enc(text)}</h{level}>");
        else
            _sb.AppendLine().AppendLine($"{new string('#', level)} {text}").AppendLine();
    }

    private void Paragraph(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;
        if (_html)
            _sb.AppendLine($"<p>{Enc(text)}</p>");
        else
            _sb.AppendLine(text).AppendLine();
    }

    /// <summary>
    /// Blank text writes nothing. Markdown fences the text as sql with trailing whitespace trimmed;
    /// html puts it, encoded, in pre and code.
    /// </summary>
    private void Code(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;
        if (_html)
            _sb.AppendLine($"<pre><code>{Enc(text)}</code></pre>");
        else
            _sb.AppendLine("```sql").AppendLine(text.TrimEnd()).AppendLine("```").AppendLine();
    }

    /// <summary>
    /// The rows are enumerated only once, in the same pass that writes them, so lazy row queries
    /// run here.
    /// </summary>
    private void Table(string[] headers, IEnumerable<string[]> rows)
    {
        if (_html)
        {
            _sb.Append("<table><tr>");
            foreach (var h in headers)
                _sb.Append($"<th>{Enc(h)}</th>");
            _sb.AppendLine("</tr>");
            foreach (var row in rows)
            {
                _sb.Append("<tr>");
                foreach (var cell in row)
                    _sb.Append($"<td>{Enc(cell)}</td>");
                _sb.AppendLine("</tr>");
            }
            _sb.AppendLine("</table>");
            return;
        }

        _sb.AppendLine("| " + string.Join(" | ", headers) + " |");
        // One --- cell per header, so two headers give "| --- | --- |", the separator row markdown
        // needs to render a table.
        _sb.AppendLine("|" + string.Concat(headers.Select(_ => " --- |")));
        foreach (var row in rows)
            _sb.AppendLine("| " + string.Join(" | ", row.Select(c => (c ?? "").Replace("|", "\\|").ReplaceLineEndings(" "))) + " |");
        _sb.AppendLine();
    }

    /// <summary>
    /// Null encodes to an empty string, so callers may pass missing values.
    /// </summary>
    private static string Enc(string? text) => WebUtility.HtmlEncode(text ?? "");
}
