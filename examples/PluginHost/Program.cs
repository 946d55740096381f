// The example host: loads one plug-in as the desktop tracker does and runs one command on it.
// Usage: PluginHost <assembly> [--option value]... <command> [arguments]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Finkit.ManicTime.Client.Plugins;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: PluginHost <assembly> [--option value]... <command> [arguments]");
    Console.Error.WriteLine("  document <process> <title> <pid> <major> <hwnd> <polls>");
    Console.Error.WriteLine("  registered | day <timeline type> <date> <properties.json> | search <from> <to>");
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

using var host = new PluginHost(Assembly.Load(new AssemblyName(args[0])));
switch (rest.FirstOrDefault())
{
    case "document":
        Document(rest.Skip(1).ToArray());
        return 0;
    case "registered":
        return CalendarCommands.Registered(host);
    case "day":
        return CalendarCommands.Day(host, rest.Skip(1).ToArray());
    case "search":
        return CalendarCommands.Search(host, rest.Skip(1).ToArray(), options);
    default:
        Console.Error.WriteLine($"unknown command: {rest.FirstOrDefault()}");
        return 2;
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
            Console.WriteLine($"{poll} {retriever.GetType().Name}: {retriever.GetDocument(application)?.ToString() ?? "none"}");
        foreach (var provider in host.StatusProviders)
            Console.WriteLine($"{poll} {provider.GetType().Name}: {provider.GetApplicationStatus(process, application.WindowHandle)?.ToString() ?? "none"}");
    }
}
