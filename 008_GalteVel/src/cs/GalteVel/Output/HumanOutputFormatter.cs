/*
 * Renders a comparison result as console text through Spectre.Console. It writes a header panel
 * with source, target and duration, then a summary table of counts, then either a success line or
 * the non-identical differences grouped by object type. WriteResult fixes that order, and
 * WriteSummary and WriteDifferencesByType both draw onto the same IAnsiConsole. GetModifiedLabel
 * supplies the status text for modified rows.
 */
using Comparing;
using Spectre.Console;
namespace GalteVel.Output;

public class HumanOutputFormatter : IOutputFormatter
{
    public void WriteResult(ComparisonResultSummary result, TextWriter writer)
    {
        // This is a reference comparison: only the exact Console.Out instance uses the shared ANSI
        // console. Any other writer, such as a file or StringWriter, gets a console with ANSI and
        // colours disabled, so no escape codes are written into it.
        var console = writer == Console.Out
            ? AnsiConsole.Console
            : AnsiConsole.Create(new AnsiConsoleSettings { Ansi = AnsiSupport.No, ColorSystem = ColorSystemSupport.NoColors, Out = new AnsiConsoleOutput(writer) });

        console.Write(
            new Panel(
                new Markup($"""
                    [bold]Source:[/] {Markup.Escape(result.SourceName)}
                    [bold]Target:[/] {Markup.Escape(result.TargetName)}
                    [dim]Duration: {result.Duration.TotalSeconds:F2}s[/]
                    """))
            
            {
                Header = new PanelHeader("[bold blue]PostgresCompare[/]"),
                Border = BoxBorder.Rounded
            });
        
        console.WriteLine();
        
        // Summary table
        WriteSummary(console, result.Stats);
        
        console.WriteLine();
        
        // Returning here skips the differences section whenever the stats report no changes,
        // whatever the Differences list holds.
        if (!result.Stats.HasChanges)
        {
            console.MarkupLine("[green]✓ Schemas are identical[/]");
            return;
        }

        // Group by type
        WriteDifferencesByType(console, result.Differences);
    }

    /// <summary>
    /// Rows for new, modified and dropped are added only when their count is above zero. The
    /// identical row is always added, so the table never ends up without rows.
    /// </summary>
    private static void WriteSummary(IAnsiConsole console, DiffStats stats)
    {
        var table = new Table()
            .Border(TableBorder.Rounded)
            .AddColumn("Status")
            .AddColumn("Count")
            .HideHeaders();

        if (stats.Added > 0)
            table.AddRow("[green]✚ New[/]", $"[green]{stats.Added}[/]");
        
        if (stats.Modified > 0)
            table.AddRow("[yellow]✎ Modified[/]", $"[yellow]{stats.Modified}[/]");
        
        if (stats.Removed > 0)
            table.AddRow("[red]✖ Dropped[/]", $"[red]{stats.Removed}[/]");
        
        table.AddRow("[dim]═ Identical[/]", $"[dim]{stats.Identical}[/]");

        console.Write(
            new Panel(table)
            {
                Header = new PanelHeader("[bold]Summary[/]"),
                Border = BoxBorder.Rounded
            });
    }

    private static void WriteDifferencesByType(IAnsiConsole console, List<ObjectDiff> differences)
    {
        // Identical entries are filtered out before grouping. Groups are ordered by the object
        // type key.
        var grouped = differences
            .Where(d => d.DiffType != DiffType.Identical)
            .GroupBy(d => d.ObjectType)
            .OrderBy(g => g.Key);

        foreach (var group in grouped)
        {
            // The plural heading appends s to the type key, so Table becomes Tables.
            console.MarkupLine($"[bold]{group.Key}s:[/]");
            
            foreach (var diff in group.OrderBy(d => d.Schema).ThenBy(d => d.ObjectName))
            {
                // The fallback arm covers any other DiffType value.
                var (icon, color) = diff.DiffType switch
                {
                    DiffType.Added => ("✚", "green"),
                    DiffType.Modified => ("✎", "yellow"),
                    DiffType.Removed => ("✖", "red"),
                    _ => ("═", "dim")
                };

                // A null or empty schema yields the bare object name; otherwise the name is
                // schema.name, e.g. public.users.
                var qualifiedName = string.IsNullOrEmpty(diff.Schema)
                    ? diff.ObjectName
                    : $"{diff.Schema}.{diff.ObjectName}";

                var statusLabel = diff.DiffType switch
                {
                    DiffType.Added => "NEW",
                    DiffType.Modified => GetModifiedLabel(diff),
                    DiffType.Removed => "DROPPED",
                    _ => ""
                };

                // The escaped name is padded to at least 40 characters, so status labels line up
                // unless a name is longer.
                console.MarkupLine($"  [{color}]{icon}[/] {Markup.Escape(qualifiedName),-40} [{color}]{statusLabel}[/]");
            }
            
            console.WriteLine();
        }
    }

    /// <summary>
    /// Lists up to three changed property names, then a count of the rest. Five property diffs
    /// named a to e give "a, b, c +2 more". With no property diffs it falls back to MODIFIED.
    /// </summary>
    private static string GetModifiedLabel(ObjectDiff diff)
    {
        if (diff.PropertyDiffs == null || diff.PropertyDiffs.Count == 0)
            return "MODIFIED";

        var props = diff.PropertyDiffs.Select(p => p.PropertyName).Take(3);
        var summary = string.Join(", ", props);
        
        if (diff.PropertyDiffs.Count > 3)
            summary += $" +{diff.PropertyDiffs.Count - 3} more";

        return summary;
    }
}
