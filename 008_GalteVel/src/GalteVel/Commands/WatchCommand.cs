/*
 * Polls a database's schema and reports when its set of differences changes. ExecuteAsync parses
 * the source and the optional target and loads a baseline once, either the target or the source
 * itself. It then loops: reload the source, compare it with the baseline, reduce the non-identical
 * differences to a sorted signature, and print and run the on-change command only when that
 * signature differs from the last one. Ctrl+C cancels a shared token that ends the load, the delay
 * and the loop with exit code 0; errors give exit code 2.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using GalteVel.Infrastructure;
using GalteVel.Output;
using GalteVel.Services;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

/// <summary>
/// Watch a database for schema changes: reload it every interval, compare it with the target
/// (or with the schema as it was when watching started) and report each new set of differences.
/// </summary>
public class WatchCommand : AsyncCommand<WatchSettings>
{
    public override async Task<int> ExecuteAsync(CommandContext context, WatchSettings settings)
    {
        var envManager = new EnvironmentManager();
        var schemaLoader = new SchemaLoader();
        var comparisonService = new ComparisonService();

        DataSource sourceData;
        DataSource? targetData = null;
        OutputFormat format;
        try
        {
            // An error parsing the source, the target or the format ends the command with exit
            // code 2 before anything is loaded.
            sourceData = DataSource.Parse(settings.Source, envManager);
            if (!string.IsNullOrEmpty(settings.Target))
                targetData = DataSource.Parse(settings.Target, envManager);
            format = OutputFormatExtensions.Parse(settings.Format);
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
            return 2;
        }

        // Only the source is reloaded each round, so it must be a live database; the target may be
        // any source DataSource.Parse accepts.
        if (sourceData is not DatabaseSource)
        {
            AnsiConsole.MarkupLine("[red]Error:[/] Watch command requires a database connection as source");
            return 2;
        }

        var options = BuildComparisonOptions(settings);
        var filterOptions = options.ToObjectTypeFilterOptions();
        var snapshotOptions = options.ToSnapshotOptions();

        using var cts = new CancellationTokenSource();
        // Setting e.Cancel keeps Ctrl+C from ending the process at once. The cancelled token
        // instead stops the pending load or delay, which surfaces as OperationCanceledException.
        ConsoleCancelEventHandler onCancel = (_, e) =>
        {
            e.Cancel = true;
            cts.Cancel();
        };
        Console.CancelKeyPress += onCancel;

        try
        {
            // The baseline is read only once, so changes made to the target while watching are not
            // picked up.
            var baseline = targetData != null
                ? await schemaLoader.LoadAsync(targetData, filterOptions, snapshotOptions, cancellationToken: cts.Token)
                : await schemaLoader.LoadAsync(sourceData, filterOptions, snapshotOptions, cancellationToken: cts.Token);

            if (format != OutputFormat.Quiet)
            {
                AnsiConsole.MarkupLine($"[blue]Watching[/] {Markup.Escape(sourceData.DisplayName)} " +
                                       $"against {Markup.Escape(targetData?.DisplayName ?? "its initial schema")} " +
                                       $"every {settings.Interval}s. Press Ctrl+C to stop.");
            }

            // The start value decides what the first round prints. A signature is always a string,
            // so null makes the first comparison against a target always print. Without a target,
            // the source is compared with its own first load; if nothing changed, the signature is
            // empty, equals the start value, and nothing prints until the schema moves.
            string? lastSignature = targetData != null ? null : "";
            while (!cts.IsCancellationRequested)
            {
                var current = await schemaLoader.LoadAsync(sourceData, filterOptions, snapshotOptions, cancellationToken: cts.Token);
                // current is the source side and baseline the target side, so Added means an
                // object now in the database but not in the baseline.
                var result = comparisonService.Compare(current, baseline, options);

                // One line per non-identical difference, such as Modified:table:public.orders,
                // sorted so the comparison's order does not matter. Only which objects differ and
                // how is recorded, so a further edit to an object already listed as Modified does
                // not trigger a new report.
                var signature = string.Join("\n", result.Differences
                    .Where(d => d.DiffType != DiffType.Identical)
                    .Select(d => $"{d.DiffType}:{d.ObjectType}:{d.Schema}.{d.ObjectName}")
                    .Order());

                if (signature != lastSignature)
                {
                    lastSignature = signature;
                    if (format != OutputFormat.Quiet)
                        AnsiConsole.MarkupLine($"[yellow]{DateTime.Now:HH:mm:ss}[/] Schema changes detected");
                    OutputFormatterFactory.Create(format).WriteResult(result, Console.Out);

                    if (result.Stats.HasChanges && !string.IsNullOrEmpty(settings.OnChangeCommand))
                        await RunOnChangeCommandAsync(settings.OnChangeCommand, cts.Token);
                }

                // Intervals below one second are raised to one, so 0 waits 1s; the token lets
                // Ctrl+C end the wait early.
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, settings.Interval)), cts.Token);
            }

            return 0;
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            return 0;
        }
        catch (Exception ex)
        {
            AnsiConsole.MarkupLine($"[red]Error:[/] {Markup.Escape(ex.Message)}");
            return 2;
        }
        finally
        {
            Console.CancelKeyPress -= onCancel;
        }
    }

    /// <summary>
    /// Runs the text through the platform shell: cmd.exe /c on Windows, /bin/sh -c elsewhere.
    /// ArgumentList passes the whole command as one argument, so the shell does the splitting.
    /// Cancelling stops the wait, not the child process.
    /// </summary>
    private static async Task RunOnChangeCommandAsync(string command, CancellationToken cancellationToken)
    {
        var isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        var startInfo = new ProcessStartInfo
        {
            FileName = isWindows ? "cmd.exe" : "/bin/sh",
            UseShellExecute = false
        };
        startInfo.ArgumentList.Add(isWindows ? "/c" : "-c");
        startInfo.ArgumentList.Add(command);

        using var process = Process.Start(startInfo);
        if (process != null)
            await process.WaitForExitAsync(cancellationToken);
    }

    private static ComparisonOptions BuildComparisonOptions(WatchSettings settings)
    {
        var options = new ComparisonOptions
        {
            SchemaFilter = settings.Schema
        };

        if (!string.IsNullOrEmpty(settings.OnlyTypes))
        {
            options.ObjectTypes = settings.OnlyTypes
                .Split(',')
                .Select(DiffCommand.NormalizeObjectType)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        if (!string.IsNullOrEmpty(settings.Ignore))
        {
            // Each entry is trimmed and lower-cased, so " Owner" sets IgnoreOwner; unrecognised
            // entries change nothing and raise no error.
            foreach (var ignore in settings.Ignore.Split(',').Select(s => s.Trim().ToLowerInvariant()))
            {
                switch (ignore)
                {
                    case "owner": options.IgnoreOwner = true; break;
                    case "tablespace": options.IgnoreTablespace = true; break;
                    case "privileges": options.IgnorePrivileges = true; break;
                    case "comments": options.IgnoreComments = true; break;
                    case "whitespace": options.IgnoreWhitespace = true; break;
                }
            }
        }

        return options;
    }
}
