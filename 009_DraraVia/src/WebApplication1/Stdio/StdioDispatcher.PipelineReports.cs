/*
 * Writes one pipeline run's comparison results to a file as HTML, CSV, JSON or Markdown.
 * GeneratePipelineReport loads the run, its pipeline's stages, the run steps that have a
 * comparison result, those comparisons, and the comparison models whose status passes the filter
 * built from CsvOptions. It then hands these lists to one builder chosen by the format. Each
 * builder walks the steps in StepIndex order, resolves the from/to labels by the same rule, and
 * takes from the shared model list only the rows whose ComparisonResultId matches the step. A null
 * or unrecognised format falls back to HTML.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using DraraVia.Models;

namespace WebApplication1.Stdio
{
    public partial class StdioDispatcher
    {
        private void GeneratePipelineReport(PgCompareContext db, int runId, CsvOptions opts)
        {
            // Find returns null for an unknown run id; the method then returns early and no file
            // is written.
            var run = db.PipelineRuns.Find(runId);
            if (run == null) return;

            // Include loads the stages in the same query. If the pipeline row is missing, the name
            // becomes "Pipeline" and the stage list is empty, so every label falls back to "Stage
            // n".
            var pipeline = db.Pipelines.Include(p => p.Stages).FirstOrDefault(p => p.PipelineId == run.PipelineId);
            string pipelineName = pipeline?.Name ?? "Pipeline";
            var stages = pipeline?.Stages.OrderBy(s => s.Order).ToList() ?? new List<PipelineStage>();

            // Steps without a comparison result are dropped here, so they appear in no format. The
            // StepIndex ordering is the order steps are printed in every report.
            var dbSteps = db.PipelineRunSteps
                .Where(s => s.PipelineRunId == runId && s.ComparisonResultId != null)
                .OrderBy(s => s.StepIndex).ToList();
            // The null-forgiving operator relies on the Where above, which already excluded steps
            // with a null ComparisonResultId.
            var comparisonIds = dbSteps.Select(s => s.ComparisonResultId!.Value).ToList();
            // Contains over a local list becomes an IN query. Row order is not kept, so the
            // builders look comparisons up by Id rather than by position.
            var comparisons = db.Comparisons.Where(c => comparisonIds.Contains(c.Id)).ToList();

            // Build status filter from CsvOptions
            var statuses = new List<string>();
            // These literals must match the stored Status values exactly, because the query below
            // compares strings for equality.
            if (opts.IncludeIdentical) statuses.Add("Identical");
            if (opts.IncludeDifferent) statuses.Add("Different");
            if (opts.IncludeOnlyInX) statuses.Add("Only in X");
            if (opts.IncludeOnlyInY) statuses.Add("Only in Y");
            // If nothing is set, default to all differences
            if (!statuses.Any())
                statuses.AddRange(["Different", "Only in X", "Only in Y"]);

            // Models with a null Status are always excluded. The sort groups rows by comparison,
            // then type, then name. The builders filter per step with Where, which keeps this
            // order, so each step's rows come out grouped by type and sorted by name.
            var models = db.ComparisonModels
                .Where(m => comparisonIds.Contains(m.ComparisonResultId) && m.Status != null && statuses.Contains(m.Status))
                .OrderBy(m => m.ComparisonResultId).ThenBy(m => m.DifferenceObjectType).ThenBy(m => m.Name)
                .ToList();

            // Matching is case-insensitive, so "CSV" selects the csv branch. A null Format yields
            // null here and goes to the default HTML branch.
            switch (opts.Format?.ToLower())
            {
                case "csv":
                    // Encoding.UTF8 makes File.WriteAllText start the file with a byte order mark.
                    File.WriteAllText(opts.Filename, BuildPipelineCsv(dbSteps, comparisons, models, stages), Encoding.UTF8);
                    break;
                case "json":
                    File.WriteAllText(opts.Filename, BuildPipelineJson(run, pipelineName, dbSteps, comparisons, models, stages), Encoding.UTF8);
                    break;
                case "md":
                    File.WriteAllText(opts.Filename, BuildPipelineMarkdown(run, pipelineName, dbSteps, comparisons, models, stages), Encoding.UTF8);
                    break;
                case "xlsx":
                    // This branch writes its file inside the builder instead of taking back a
                    // string.
                    BuildPipelineExcel(opts.Filename, dbSteps, comparisons, models, stages);
                    break;
                default:
                    File.WriteAllText(opts.Filename, BuildPipelineHtml(run, pipelineName, dbSteps, comparisons, models, stages), Encoding.UTF8);
                    break;
            }
        }

        private string BuildPipelineHtml(
            PipelineRun run, string pipelineName,
            List<PipelineRunStep> dbSteps, List<ComparisonResult> comparisons,
            List<ComparisonModel> models, List<PipelineStage> stages)
        {
            // Maps a step's comparison status to a CSS badge class. "Unknown" and any value not
            // listed get the grey not-run style.
            static string BadgeClass(string? status) => status switch
            {
                "Different"         => "badge-different",
                "Error" or "Failed" => "badge-error",
                "Identical"         => "badge-identical",
                _                   => "badge-notrun",
            };

            // Renames the two one-sided statuses to New and Dropped for display. The result is
            // also used as a CSS class suffix. Any other value passes through unchanged.
            static string MapStatus(string? ok) => ok switch
            {
                "Only in X" => "New",
                "Only in Y" => "Dropped",
                _           => ok!,
            };

            // Steps are counted by their comparison's status. A step whose comparison is missing
            // or has another status counts in neither total, so Identical plus Different can be
            // less than Steps.
            int identicalSteps = 0, diffSteps = 0;
            // This counts the filtered model rows, so when IncludeIdentical is set, the Identical
            // rows are counted as diffs too.
            int totalDiffs = models.Count;
            foreach (var s in dbSteps)
            {
                var c = comparisons.FirstOrDefault(x => x.Id == s.ComparisonResultId);
                if (c != null)
                {
                    if (c.Status == "Different") diffSteps++;
                    else if (c.Status == "Identical") identicalSteps++;
                }
            }

            var rows = new StringBuilder();
            // Braces are doubled because this is an interpolated verbatim string; single braces
            // would be read as holes. The pipeline name is HTML-encoded in both the title and the
            // heading.
            rows.Append($@"<!DOCTYPE html><html><head><meta charset=""utf-8""/>
<title>Pipeline Report: {WebUtility.HtmlEncode(pipelineName)}</title>
<style>
*{{box-sizing:border-box}}body{{font-family:-apple-system,BlinkMacSystemFont,'Segoe UI',sans-serif;margin:0;color:#111827;background:#f8fafc}}
.hdr{{background:#1e293b;color:#fff;padding:24px 32px}}.hdr h1{{margin:0 0 4px;font-size:20px;font-weight:700}}
.meta{{font-size:13px;color:#94a3b8}}.content{{padding:24px 32px;max-width:1100px}}
.summary{{display:flex;gap:12px;margin-bottom:24px;flex-wrap:wrap}}
.stat{{background:#fff;border:1px solid #e2e8f0;border-radius:8px;padding:12px 18px;min-width:90px}}
.stat .lbl{{font-size:10px;color:#6b7280;text-transform:uppercase;letter-spacing:.06em;margin-bottom:4px}}
.stat .val{{font-size:24px;font-weight:700}}
.step{{border:1px solid #e2e8f0;border-radius:8px;margin-bottom:14px;overflow:hidden;background:#fff}}
.step-hdr{{padding:11px 16px;background:#f9fafb;display:flex;align-items:center;gap:10px;border-bottom:1px solid #e2e8f0}}
.step-title{{font-weight:600;font-size:14px;flex:1}}.step-count{{font-size:12px;color:#6b7280}}
.badge{{font-size:11px;font-weight:600;padding:2px 9px;border-radius:20px}}
.badge-identical{{background:#dcfce7;color:#15803d}}.badge-different{{background:#fef3c7;color:#b45309}}
.badge-error{{background:#fee2e2;color:#b91c1c}}.badge-notrun{{background:#f3f4f6;color:#6b7280}}
table{{width:100%;border-collapse:collapse;font-size:13px}}
th{{text-align:left;padding:7px 12px;font-size:10px;text-transform:uppercase;letter-spacing:.06em;color:#6b7280;background:#f9fafb;border-bottom:1px solid #e2e8f0}}
td{{padding:7px 12px;border-bottom:1px solid #f3f4f6}}tr:last-child td{{border-bottom:none}}
.s-Different{{color:#b45309;font-weight:500}}.s-New{{color:#2563eb;font-weight:500}}
.s-Dropped{{color:#7c3aed;font-weight:500}}.s-Error{{color:#b91c1c;font-weight:500}}
.no-diffs{{padding:16px;color:#9ca3af;font-size:13px;text-align:center}}
</style></head><body>
<div class=""hdr""><h1>{WebUtility.HtmlEncode(pipelineName)}</h1>");
            // The run time is converted to local time and printed as weekday, day, month name,
            // year and 24-hour time.
            rows.Append($@"<div class=""meta"">Run {run.CreatedAt.ToLocalTime():ddd, dd MMM yyyy HH:mm} &nbsp;·&nbsp; Status: {run.Status}</div></div>");
            rows.Append(@"<div class=""content""><div class=""summary"">");
            rows.Append($@"<div class=""stat""><div class=""lbl"">Steps</div><div class=""val"">{dbSteps.Count}</div></div>");
            rows.Append($@"<div class=""stat""><div class=""lbl"">Total diffs</div><div class=""val"">{totalDiffs}</div></div>");
            rows.Append($@"<div class=""stat""><div class=""lbl"">Identical</div><div class=""val"">{identicalSteps}</div></div>");
            rows.Append($@"<div class=""stat""><div class=""lbl"">Different</div><div class=""val"">{diffSteps}</div></div>");
            rows.Append("</div>");

            // There is one card per step, with a header showing the step number, the labels, a
            // status badge, and the difference count.
            for (int i = 0; i < dbSteps.Count; i++)
            {
                var step = dbSteps[i];
                var comparison = comparisons.FirstOrDefault(c => c.Id == step.ComparisonResultId);
                // The step's own label wins. Otherwise the stage at StepIndex supplies "from", and
                // the next stage supplies "to". With stages [A, B, C], StepIndex 1 gives B → C.
                // StepIndex 2 gives C → "Stage 4", because no fourth stage exists.
                string fromLabel = !string.IsNullOrEmpty(step.XLabel)
                    ? step.XLabel
                    : (step.StepIndex < stages.Count ? stages[step.StepIndex].Label : $"Stage {step.StepIndex + 1}");
                string toLabel = !string.IsNullOrEmpty(step.YLabel)
                    ? step.YLabel
                    : (step.StepIndex + 1 < stages.Count ? stages[step.StepIndex + 1].Label : $"Stage {step.StepIndex + 2}");
                // "Unknown" covers a step whose comparison id was not among the loaded
                // comparisons.
                string status = comparison?.Status ?? "Unknown";
                var stepModels = models.Where(m => m.ComparisonResultId == step.ComparisonResultId).ToList();

                rows.Append($@"<div class=""step""><div class=""step-hdr"">");
                rows.Append($@"<span class=""step-title"">Step {step.StepIndex + 1}: {WebUtility.HtmlEncode(fromLabel)} &rarr; {WebUtility.HtmlEncode(toLabel)}</span>");
                rows.Append($@"<span class=""badge {BadgeClass(status)}"">{status}</span>");
                // Pluralises the count: 1 gives "1 difference", 3 gives "3 differences". No count
                // is shown at zero.
                if (stepModels.Count > 0) rows.Append($@"<span class=""step-count"">{stepModels.Count} difference{(stepModels.Count == 1 ? "" : "s")}</span>");
                rows.Append("</div>");
                if (stepModels.Count > 0)
                {
                    rows.Append(@"<table><tr><th>Object</th><th>Type</th><th>Status</th></tr>");
                    foreach (var m in stepModels)
                    {
                        // The mapped status becomes the class "s-" plus the status. Only
                        // Different, New, Dropped and Error have colour rules in the stylesheet
                        // above, so Identical rows render unstyled.
                        string mapped = MapStatus(m.Status ?? "");
                        // The X schema is preferred, then the Y schema. When both are empty, the
                        // object name is shown without a dot prefix.
                        string schema = m.XSchema ?? m.YSchema ?? "";
                        string objName = !string.IsNullOrEmpty(schema) ? $"{schema}.{m.Name}" : m.Name;
                        rows.Append($"<tr><td>{WebUtility.HtmlEncode(objName)}</td><td>{WebUtility.HtmlEncode(m.DifferenceObjectType ?? "")}</td><td class=\"s-{mapped}\">{mapped}</td></tr>");
                    }
                    rows.Append("</table>");
                }
                else rows.Append(@"<div class=""no-diffs"">All objects are identical</div>");
                rows.Append("</div>");
            }

            rows.Append("</div></body></html>");
            return rows.ToString();
        }

        /// <summary>
        /// Produces one line per model row under a fixed header. A step with no matching rows
        /// contributes no lines at all.
        /// </summary>
        private string BuildPipelineCsv(
            List<PipelineRunStep> dbSteps, List<ComparisonResult> comparisons,
            List<ComparisonModel> models, List<PipelineStage> stages)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Step,From,To,Object Type,Object Name,Status");
            foreach (var step in dbSteps)
            {
                string fromLabel = !string.IsNullOrEmpty(step.XLabel) ? step.XLabel
                    : (step.StepIndex < stages.Count ? stages[step.StepIndex].Label : $"Stage {step.StepIndex + 1}");
                string toLabel = !string.IsNullOrEmpty(step.YLabel) ? step.YLabel
                    : (step.StepIndex + 1 < stages.Count ? stages[step.StepIndex + 1].Label : $"Stage {step.StepIndex + 2}");
                // The step number is shown one-based, so StepIndex 0 prints as "Step 1".
                string stepLabel = $"Step {step.StepIndex + 1}";
                var stepModels = models.Where(m => m.ComparisonResultId == step.ComparisonResultId).ToList();
                foreach (var m in stepModels)
                {
                    string schema = m.XSchema ?? m.YSchema ?? "";
                    string name   = !string.IsNullOrEmpty(schema) ? $"{schema}.{m.Name}" : m.Name;
                    // Every field passes through CsvEscape. The status is converted by
                    // MapTableDiffValue rather than the New/Dropped mapping used in the HTML, JSON
                    // and Markdown output.
                    sb.AppendLine($"{CsvEscape(stepLabel)},{CsvEscape(fromLabel ?? "")},{CsvEscape(toLabel ?? "")},{CsvEscape(m.DifferenceObjectType ?? "")},{CsvEscape(name ?? "")},{CsvEscape(MapTableDiffValue(m.Status ?? ""))}");
                }
            }
            return sb.ToString();
        }

        private string BuildPipelineJson(
            PipelineRun run, string pipelineName,
            List<PipelineRunStep> dbSteps, List<ComparisonResult> comparisons,
            List<ComparisonModel> models, List<PipelineStage> stages)
        {
            static string MapStatus(string? s) => s switch { "Only in X" => "New", "Only in Y" => "Dropped", _ => s! };
            // Serialising a single string gives a quoted, escaped JSON string literal, which lets
            // the document be assembled by hand with correct escaping.
            static string J(string s) => System.Text.Json.JsonSerializer.Serialize(s);

            var sb = new StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine($"  \"pipeline\": {J(pipelineName)},");
            // The run id is emitted as a bare number, without quotes.
            sb.AppendLine($"  \"runId\": {run.PipelineRunId},");
            sb.AppendLine($"  \"status\": {J(run.Status)},");
            // Round-trip "o" format keeps fractional seconds and the local offset, so the value
            // can be parsed back exactly.
            sb.AppendLine($"  \"createdAt\": {J(run.CreatedAt.ToLocalTime().ToString("o"))},");
            sb.AppendLine("  \"steps\": [");
            for (int i = 0; i < dbSteps.Count; i++)
            {
                var step = dbSteps[i];
                string fromLabel = !string.IsNullOrEmpty(step.XLabel) ? step.XLabel
                    : (step.StepIndex < stages.Count ? stages[step.StepIndex].Label : $"Stage {step.StepIndex + 1}");
                string toLabel = !string.IsNullOrEmpty(step.YLabel) ? step.YLabel
                    : (step.StepIndex + 1 < stages.Count ? stages[step.StepIndex + 1].Label : $"Stage {step.StepIndex + 2}");
                var comparison = comparisons.FirstOrDefault(c => c.Id == step.ComparisonResultId);
                var stepModels = models.Where(m => m.ComparisonResultId == step.ComparisonResultId).ToList();
                sb.AppendLine("    {");
                // The JSON stepIndex stays zero-based, unlike the one-based "Step n" labels in the
                // other formats.
                sb.AppendLine($"      \"stepIndex\": {step.StepIndex},");
                sb.AppendLine($"      \"from\": {J(fromLabel)},");
                sb.AppendLine($"      \"to\": {J(toLabel)},");
                sb.AppendLine($"      \"status\": {J(comparison?.Status ?? "Unknown")},");
                sb.AppendLine("      \"differences\": [");
                for (int j = 0; j < stepModels.Count; j++)
                {
                    var m = stepModels[j];
                    string schema = m.XSchema ?? m.YSchema ?? "";
                    string name = !string.IsNullOrEmpty(schema) ? $"{schema}.{m.Name}" : m.Name;
                    sb.Append($"        {{\"objectType\":{J(m.DifferenceObjectType ?? "")},\"name\":{J(name ?? "")},\"status\":{J(MapStatus(m.Status ?? ""))}}}");
                    // A comma is added after every element except the last, because JSON does not
                    // allow a trailing comma.
                    if (j < stepModels.Count - 1) sb.Append(",");
                    sb.AppendLine();
                }
                sb.Append("      ]");
                sb.AppendLine();
                sb.Append("    }");
                // The same rule applies to step objects: the last step gets no comma before the
                // closing bracket.
                if (i < dbSteps.Count - 1) sb.Append(",");
                sb.AppendLine();
            }
            sb.AppendLine("  ]");
            sb.AppendLine("}");
            return sb.ToString();
        }

        private string BuildPipelineMarkdown(
            PipelineRun run, string pipelineName,
            List<PipelineRunStep> dbSteps, List<ComparisonResult> comparisons,
            List<ComparisonModel> models, List<PipelineStage> stages)
        {
            static string MapStatus(string? s) => s switch { "Only in X" => "New", "Only in Y" => "Dropped", _ => s! };
            int totalDiffs = models.Count;
            var sb = new StringBuilder();
            sb.AppendLine($"# {pipelineName}");
            sb.AppendLine();
            // The two trailing spaces force a Markdown line break, so the header fields render on
            // separate lines.
            sb.AppendLine($"**Run:** {run.CreatedAt.ToLocalTime():ddd, dd MMM yyyy HH:mm}  ");
            sb.AppendLine($"**Status:** {run.Status}  ");
            sb.AppendLine($"**Steps:** {dbSteps.Count}  ");
            sb.AppendLine($"**Total differences:** {totalDiffs}");
            sb.AppendLine();
            foreach (var step in dbSteps)
            {
                string fromLabel = !string.IsNullOrEmpty(step.XLabel) ? step.XLabel
                    : (step.StepIndex < stages.Count ? stages[step.StepIndex].Label : $"Stage {step.StepIndex + 1}");
                string toLabel = !string.IsNullOrEmpty(step.YLabel) ? step.YLabel
                    : (step.StepIndex + 1 < stages.Count ? stages[step.StepIndex + 1].Label : $"Stage {step.StepIndex + 2}");
                var comparison = comparisons.FirstOrDefault(c => c.Id == step.ComparisonResultId);
                var stepModels = models.Where(m => m.ComparisonResultId == step.ComparisonResultId).ToList();
                // Labels and names are written as-is here, not escaped for Markdown.
                sb.AppendLine($"## Step {step.StepIndex + 1}: {fromLabel} → {toLabel}");
                sb.AppendLine();
                sb.AppendLine($"**Status:** {comparison?.Status ?? "Unknown"}");
                sb.AppendLine();
                if (stepModels.Count > 0)
                {
                    sb.AppendLine("| Object | Type | Status |");
                    sb.AppendLine("|--------|------|--------|");
                    foreach (var m in stepModels)
                    {
                        string schema = m.XSchema ?? m.YSchema ?? "";
                        string objName = !string.IsNullOrEmpty(schema) ? $"{schema}.{m.Name}" : m.Name;
                        sb.AppendLine($"| {objName} | {m.DifferenceObjectType} | {MapStatus(m.Status ?? "")} |");
                    }
                }
                else
                    sb.AppendLine("_All objects are identical._");
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the same text BuildPipelineCsv produces to the given filename, using UTF-8
        /// encoding.
        /// </summary>
        private void BuildPipelineExcel(
            string filename,
            List<PipelineRunStep> dbSteps, List<ComparisonResult> comparisons,
            List<ComparisonModel> models, List<PipelineStage> stages)
        {
            var csv = BuildPipelineCsv(dbSteps, comparisons, models, stages);
            File.WriteAllText(filename, csv, Encoding.UTF8);
        }
    }
}
