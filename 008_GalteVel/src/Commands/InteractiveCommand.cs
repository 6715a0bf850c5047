/*
 * Turns two source specs into loaded schemas and compares them, then lets the user browse the
 * differences from the keyboard. Schema loading and the comparison each run under a status
 * spinner. The comparison uses fixed ignore options, so owner, tablespace, privilege, column
 * order, whitespace and comment differences are never reported here. The result is computed once
 * and never changes, and RunInteractiveLoop redraws it on every key press. The current filter is
 * the only state kept between redraws. The s and j keys dump the full result through an output
 * formatter and wait for a key before the loop redraws.
 */
using GalteVel.Infrastructure;
using GalteVel.Output;
using GalteVel.Services;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

/// <summary>
/// Interactive mode for browsing comparison results.
/// </summary>
public class InteractiveCommand : AsyncCommand<InteractiveSettings>
{
    /// <summary>
    /// Returns 2 when either spec fails to parse and 0 once the user leaves the loop; exceptions
    /// from schema loading or comparison are not caught here and propagate to the caller.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, InteractiveSettings settings)
    {
        var environmentManager = new EnvironmentManager();
        var schemaLoader = new SchemaLoader();
        var comparisonService = new ComparisonService();

        // Parse and validate sources
        DataSource sourceData;
        DataSource targetData;

        try
        {
            // Both specs are parsed before any schema is loaded, so a bad target spec returns 2
            // without any load work being done.
            sourceData = DataSource.Parse(settings.Source, environmentManager);
            targetData = DataSource.Parse(settings.Target, environmentManager);
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
            return 2;
        }

        // Load schemas
        LoadedSchema source = null!;
        LoadedSchema target = null!;

        await AnsiConsole.Status()
            .StartAsync("Loading schemas...", async ctx =>
            {
                ctx.Status($"Loading {sourceData.DisplayName}...");
                source = await schemaLoader.LoadAsync(sourceData);
                ctx.Status($"Loading {targetData.DisplayName}...");
                target = await schemaLoader.LoadAsync(targetData);
            });

        source = await schemaLoader.LoadAsync(sourceData);
        target = await schemaLoader.LoadAsync(targetData);

        // Run comparison
        var options = new ComparisonOptions
        {
            IgnoreOwner = true,
            IgnoreTablespace = true,
            IgnorePrivileges = true,
            IgnoreColumnOrder = true,
            IgnoreWhitespace = true,
            IgnoreComments = true
        };

        // Compare runs on a thread-pool thread through Task.Run, so the spinner keeps animating,
        // and each progress message replaces the spinner text.
        var result = await AnsiConsole.Status()
            .StartAsync("Comparing...", async ctx =>
            {
                var progress = new Progress<string>(msg => ctx.Status(msg));
                return await Task.Run(() => comparisonService.Compare(source, target, options, progress));
            });

        // Interactive loop
        await RunInteractiveLoop(result, options);

        return 0;
    }

    /// <summary>
    /// Clears and redraws the whole screen on each pass. filterType starts as all, which shows
    /// every non-identical diff, and is the only value carried from one key press to the next.
    /// </summary>
    private static async Task RunInteractiveLoop(ComparisonResultSummary result, ComparisonOptions options)
    {
        var filterType = "all";
        var exitLoop = false;

        while (!exitLoop)
        {
            AnsiConsole.Clear();

            // Header
            AnsiConsole.Write(new Panel(new Markup(
                $"[bold]Source:[/] {result.SourceName}\n" +
                $"[bold]Target:[/] {result.TargetName}\n" +
                $"[dim]Filter: {filterType} | Duration: {result.Duration.TotalSeconds:F2}s[/]"))
            {
                Header = new PanelHeader("[bold blue]PrivoTro Interactive[/]"),
                Border = BoxBorder.Rounded
            });
            AnsiConsole.WriteLine();

            // Summary table
            var summaryTable = new Table()
                .Border(TableBorder.Rounded)
                .AddColumn("Status")
                .AddColumn("Count")
                .HideHeaders();

            // Rows with a zero count are left out, but the Identical row is added even when its
            // count is zero.
            if (result.Stats.Added > 0)
                summaryTable.AddRow("[green]✚ New[/]", $"[green]{result.Stats.Added}[/]");
            if (result.Stats.Modified > 0)
                summaryTable.AddRow("[yellow]✎ Modified[/]", $"[yellow]{result.Stats.Modified}[/]");
            if (result.Stats.Removed > 0)
                summaryTable.AddRow("[red]✖ Dropped[/]", $"[red]{result.Stats.Removed}[/]");
            summaryTable.AddRow("[dim]═ Identical[/]", $"[dim]{result.Stats.Identical}[/]");

            AnsiConsole.Write(summaryTable);
            AnsiConsole.WriteLine();

            // Show differences based on filter
            var filteredDiffs = FilterDifferences(result.Differences, filterType);
            // Each ObjectType becomes one tree, and the trees are drawn in key order.
            var grouped = filteredDiffs
                .GroupBy(d => d.ObjectType)
                .OrderBy(g => g.Key);

            foreach (var group in grouped)
            {
                // The header counts the whole group, but at most 20 nodes are added beneath it; a
                // group of 27 shows 20 nodes plus an "... and 7 more" line.
                var tree = new Tree($"[bold]{group.Key}s[/] ({group.Count()})");

                foreach (var diff in group.Take(20))
                {
                    // FilterDifferences never returns Identical entries, so the default arm only
                    // applies to DiffType values without an explicit case.
                    var (color, icon) = diff.DiffType switch
                    {
                        DiffType.Added => ("green", "✚"),
                        DiffType.Modified => ("yellow", "✎"),
                        DiffType.Removed => ("red", "✖"),
                        _ => ("dim", "═")
                    };

                    // Objects with a null or empty schema print their bare name; otherwise
                    // schema.name is printed and escaped, because brackets in names would be
                    // parsed as markup.
                    var qualifiedName = string.IsNullOrEmpty(diff.Schema) 
                        ? diff.ObjectName 
                        : $"{diff.Schema}.{diff.ObjectName}";

                    var node = tree.AddNode($"[{color}]{icon}[/] {Markup.Escape(qualifiedName)}");

                    // Show property diffs for modified objects
                    if (diff.PropertyDiffs != null && diff.PropertyDiffs.Count > 0)
                    {
                        // Shows at most three property changes per object; with five, three lines
                        // print followed by "... and 2 more". Null values print as the literal
                        // text null.
                        foreach (var prop in diff.PropertyDiffs.Take(3))
                        {
                            node.AddNode($"[dim]{prop.PropertyName}:[/] {Markup.Escape(prop.SourceValue ?? "null")} → {Markup.Escape(prop.TargetValue ?? "null")}");
                        }
                        if (diff.PropertyDiffs.Count > 3)
                        {
                            node.AddNode($"[dim]... and {diff.PropertyDiffs.Count - 3} more[/]");
                        }
                    }
                }

                if (group.Count() > 20)
                {
                    tree.AddNode($"[dim]... and {group.Count() - 20} more[/]");
                }

                AnsiConsole.Write(tree);
                AnsiConsole.WriteLine();
            }

            // Menu
            AnsiConsole.WriteLine();
            AnsiConsole.MarkupLine("[dim]─────────────────────────────────────────────────[/]");
            AnsiConsole.MarkupLine("[dim]Commands:[/] [blue]a[/]ll | [green]n[/]ew | [yellow]m[/]odified | [red]d[/]ropped | [blue]s[/]ql | [blue]j[/]son | [blue]q[/]uit");

            // The intercepted key is not echoed; any key not handled below just redraws with the
            // same filter.
            var key = Console.ReadKey(true);
            switch (char.ToLower(key.KeyChar))
            {
                case 'a':
                    filterType = "all";
                    break;
                case 'n':
                    filterType = "added";
                    break;
                case 'm':
                    filterType = "modified";
                    break;
                case 'd':
                    filterType = "removed";
                    break;
                case 's':
                    await ShowSqlOutput(result);
                    break;
                case 'j':
                    await ShowJsonOutput(result);
                    break;
                case 'q':
                // Escape quits the loop the same way q does.
                case '\x1b': // Escape
                    exitLoop = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Any filter string other than the three named ones, including all, falls to the default arm,
    /// which keeps every diff except Identical; each arm builds a new list.
    /// </summary>
    private static List<ObjectDiff> FilterDifferences(List<ObjectDiff> diffs, string filter)
    {
        return filter switch
        {
            "added" => diffs.Where(d => d.DiffType == DiffType.Added).ToList(),
            "modified" => diffs.Where(d => d.DiffType == DiffType.Modified).ToList(),
            "removed" => diffs.Where(d => d.DiffType == DiffType.Removed).ToList(),
            _ => diffs.Where(d => d.DiffType != DiffType.Identical).ToList()
        };
    }

    /// <summary>
    /// Writes plain text straight to Console.Out and then blocks on a key, so the loop's next Clear
    /// does not wipe the output at once; the work is synchronous, so a completed task is returned.
    /// </summary>
    private static Task ShowSqlOutput(ComparisonResultSummary result)
    {
        AnsiConsole.Clear();
        AnsiConsole.MarkupLine("[bold blue]SQL Output[/]");
        AnsiConsole.MarkupLine("[dim]Press any key to return...[/]");
        AnsiConsole.WriteLine();

        var formatter = new SqlOutputFormatter();
        formatter.WriteResult(result, Console.Out);

        Console.ReadKey(true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Works like ShowSqlOutput but uses the JSON formatter.
    /// </summary>
    private static Task ShowJsonOutput(ComparisonResultSummary result)
    {
        AnsiConsole.Clear();
        AnsiConsole.MarkupLine("[bold blue]JSON Output[/]");
        AnsiConsole.MarkupLine("[dim]Press any key to return...[/]");
        AnsiConsole.WriteLine();

        var formatter = new JsonOutputFormatter();
        formatter.WriteResult(result, Console.Out);

        Console.ReadKey(true);
        return Task.CompletedTask;
    }
}
