/*
 * Lists the configured environments, either as indented camel-cased JSON or as a rounded Spectre
 * table sorted by name. When there are none it prints a hint and exits 0. Each table row gets its
 * host and database from ParseHostDb, which falls back to "?" so one unparsable URI does not abort
 * the listing. An exception escaping the listing exits 2.
 */
using System.Text.Json;
using GalteVel.Infrastructure;
using Spectre.Console;
using Spectre.Console.Cli;

namespace GalteVel.Commands;

public class EnvListCommand : Command<EnvListSettings>
{
    public override int Execute(CommandContext context, EnvListSettings settings)
    {
        try
        {
            var envManager = new EnvironmentManager(null);
            var environments = envManager.GetAllEnvironments();

            // This check runs before the Json branch, so with --json and no environments the
            // output is these markup lines rather than an empty JSON array.
            if (environments.Count == 0)
            {
                AnsiConsole.MarkupLine("[dim]No environments configured.[/]");
                AnsiConsole.MarkupLine("[dim]Add one with: pgc env add <name> --uri postgres://...[/]");
                return 0;
            }

            if (settings.Json)
            {
                // JSON keeps the order returned by the manager; only the table below is sorted by
                // name.
                var json = JsonSerializer.Serialize(environments, new JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                });
                Console.WriteLine(json);
            }
            else
            {
                var table = new Table()
                    .Border(TableBorder.Rounded)
                    .AddColumn("Name")
                    .AddColumn("Host/Database")
                    .AddColumn("Flags")
                    .AddColumn("Description");

                foreach (var env in environments.OrderBy(e => e.Name))
                {
                    var (host, db) = ParseHostDb(env.Uri);
                    // Only user-supplied text goes through Markup.Escape, so brackets in a name or
                    // description are not parsed as markup. The flags cell holds fixed markup and
                    // is left as is.
                    var flags = env.ReadOnly ? "[yellow]readonly[/]" : "";
                    table.AddRow($"[blue]@{Markup.Escape(env.Name)}[/]", Markup.Escape($"{host}/{db}"), flags, Markup.Escape(env.Description ?? ""));
                }

                AnsiConsole.Write(table);
            }

            return 0;
        }
        catch (Exception ex)
        {
            AnsiConsole.WriteException(ex);
            return 2;
        }
    }

    private static (string host, string db) ParseHostDb(string uri)
    {
        try
        {
            // A parse failure yields ("?", "?"). A parsed builder with only one part missing, for
            // example no database, shows "host/?".
            var source = new DatabaseSource(uri, null);
            var builder = source.GetConnectionBuilder();
            return (builder.Host ?? "?", builder.Database ?? "?");
        }
        catch
        {
            return ("?", "?");
        }
    }
}
