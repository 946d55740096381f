// Runs the calendar stand-in until it is stopped (Ctrl+C or SIGTERM).
// Usage: CalendarServer <data.json> [--http-port N] [--https-port N] [--cert-file path]
using System;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: CalendarServer <data.json> [--http-port N] [--https-port N] [--cert-file path]");
    return 2;
}

string Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;

await using var server = await CalendarServer.CalendarServer.StartAsync(args[0],
    int.Parse(Option("--http-port") ?? "0"), int.Parse(Option("--https-port") ?? "0"), Option("--cert-file"));
Console.WriteLine($"graph {server.GraphUrl}");
Console.WriteLine($"ews {server.EwsUrl}");
Console.WriteLine($"google {server.GoogleUrl}");
Console.Out.Flush();
await server.WaitForShutdownAsync();
return 0;
