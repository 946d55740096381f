// The example host: loads one plug-in as the desktop tracker does and runs one command on it.
// Usage: PluginHost <assembly> [--option value]... <command> [arguments]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: PluginHost <assembly> [--option value]... <command> [arguments]");
    Console.Error.WriteLine("  options: --set <key>=<value> (a setting, repeatable), --data <dir>, --content <dir>");
    Console.Error.WriteLine("  document <process> <title> <pid> <major> <hwnd> <polls>");
    Console.Error.WriteLine("  list | day <timeline type> <date> <properties.json> | search <timeline type> <from> <to> <properties.json>");
    return 2;
}

var options = new Dictionary<string, List<string>>();
var rest = new List<string>();
for (var i = 1; i < args.Length; i++)
{
    if (args[i].StartsWith("--") && i + 1 < args.Length)
    {
        var name = args[i][2..];
        if (!options.TryGetValue(name, out var values)) options[name] = values = new List<string>();
        values.Add(args[++i]);
    }
    else rest.Add(args[i]);
}

var assembly = Assembly.Load(new AssemblyName(args[0]));
var assemblyDir = Path.GetDirectoryName(assembly.Location);
var settings = new GlobalAppSettings(options.GetValueOrDefault("data")?.Last() ?? assemblyDir,
    options.GetValueOrDefault("set", new List<string>()).Select(x => x.Split('=', 2)).ToDictionary(x => x[0], x => x[1]));
var context = new PluginContext { AssemblyDir = assemblyDir, ContentDir = options.GetValueOrDefault("content")?.Last() ?? assemblyDir };
using var host = new PluginHost(assembly, context, settings);
switch (rest.FirstOrDefault())
{
    case "document":
        Document(rest.Skip(1).ToArray());
        return 0;
    case "list":
        CalendarCommands.List(host);
        return 0;
    case "day":
        return CalendarCommands.Day(host, rest.Skip(1).ToArray());
    case "search":
        return CalendarCommands.Search(host, rest.Skip(1).ToArray());
    default:
        Console.Error.WriteLine($"unknown command: {rest.FirstOrDefault()}");
        return 2;
}

// The answer, or where the call stopped.
string Answer(Func<object> ask)
{
    try
    {
        return ask()?.ToString() ?? "none";
    }
    catch (Exception ex)
    {
        return $"{ex.GetType().Name}: {ex.Message}";
    }
}

int? OptionalInt(string text) => int.TryParse(text, out var value) ? value : null;

void Document(string[] a)
{
    var application = new ApplicationInfo
    {
        ProcessName = a[0], WindowTitle = a[1], ProcessId = OptionalInt(a[2]), ProductMajorPart = OptionalInt(a[3]),
        WindowHandle = OptionalInt(a[4]) ?? 0
    };
    var process = new ActiveProcess
        { ProcessName = application.ProcessName, ProcessId = application.ProcessId, ProductMajorPart = application.ProductMajorPart };
    var polls = a.Length > 5 ? int.Parse(a[5]) : 1;
    for (var poll = 1; poll <= polls; poll++)
    {
        if (poll > 1) Thread.Sleep(1000);
        foreach (var retriever in host.DocumentRetreivers)
            Console.WriteLine($"{poll} {retriever.GetType().Name}: {Answer(() => retriever.GetDocument(application))}");
        foreach (var provider in host.StatusProviders)
            Console.WriteLine($"{poll} {provider.GetType().Name}: {Answer(() => provider.GetApplicationStatus(process, application.WindowHandle))}");
    }
}
