// The example host's calendar commands: what a plug-in registered, a day view and a search of a
// timeline, as the tracker asks its day-view loaders and activity fetchers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Finkit.ManicTime.Client.Main.Plugins;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Plugins.Servers;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Time;

public static class CalendarCommands
{
    /// <summary>Prints the timeline types, source types, loaders, fetchers and wizards the plug-in registered.</summary>
    public static int Registered(PluginHost host)
    {
        foreach (var type in host.Resolve<TimelineRegistry>().TimelineTypes)
            Console.WriteLine($"timeline type {type.Name}: {type.GetDefaultDisplayName()}");
        var sources = host.Resolve<SourceTypeRegistry>();
        foreach (var source in sources.SourceTypes)
            Console.WriteLine($"source type {source.Name}: {source.DisplayName} (help {source.HelpTopic})");
        foreach (var (name, loader) in sources.DayViewLoaders) Console.WriteLine($"day view loader {name}: {loader.GetType().Name}");
        foreach (var (name, fetcher) in sources.ActivityFetchers) Console.WriteLine($"activity fetcher {name}: {fetcher.GetType().Name}");
        foreach (var name in sources.AddTimelineViewModelFactories.Keys) Console.WriteLine($"add-timeline wizard {name}");
        return 0;
    }

    /// <summary>day &lt;timeline type&gt; &lt;date&gt; &lt;properties.json&gt;: the timeline's day view of that date.</summary>
    public static int Day(PluginHost host, string[] a)
    {
        var timeline = CreateTimeline(host, a[0], a[2]);
        var from = DateTime.Parse(a[1]).Date + host.Resolve<GlobalAppSettings>().GetSnapshot(null, false).GetDayStartShift();
        Exception error = null;
        var done = new ManualResetEventSlim();
        host.Resolve<SourceTypeRegistry>().DayViewLoaders[timeline.SourceTypeName].BeginLoad(
            new Dictionary<Timeline, object> { [timeline] = null }, from, from.AddDays(1), (results, e) =>
            {
                error = e;
                if (e == null) Print(results[timeline].Activities);
                done.Set();
            });
        if (!done.Wait(TimeSpan.FromMinutes(1))) error = new TimeoutException("the day view did not load");
        if (error != null) Console.WriteLine($"error: {error.GetType().Name}: {error.Message}");
        return error == null ? 0 : 1;
    }

    /// <summary>
    /// search &lt;from&gt; &lt;to&gt;: what the fetcher yields for the days from..to, of the timeline
    /// --timeline (default: the plug-in's first timeline type) with the properties file --properties.
    /// </summary>
    public static int Search(PluginHost host, string[] a, Dictionary<string, List<string>> options)
    {
        var type = options.TryGetValue("timeline", out var types) ? types[0] : host.Resolve<TimelineRegistry>().TimelineTypes[0].Name;
        var timeline = CreateTimeline(host, type, options.TryGetValue("properties", out var files) ? files[0] : null);
        try
        {
            Print(host.Resolve<SourceTypeRegistry>().ActivityFetchers[timeline.SourceTypeName]
                .Enumerate(timeline, DateTime.Parse(a[0]).ToDayNumber(), DateTime.Parse(a[1]).ToDayNumber(), null, false));
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
            return 1;
        }
    }

    /// <summary>
    /// A timeline of the type, made by the plug-in's factory. A name of the properties file that is
    /// a text member of the timeline (TimelineKey, DisplayName, ...) sets it; any other is a stored property.
    /// </summary>
    private static Timeline CreateTimeline(PluginHost host, string type, string propertiesFile)
    {
        var timeline = host.Resolve<ITimelineFactory>().Create(type, type);
        timeline.SourceTypeName = type;
        if (propertiesFile == null) return timeline;
        foreach (var property in JsonDocument.Parse(File.ReadAllText(propertiesFile)).RootElement.EnumerateObject())
        {
            var member = timeline.GetType().GetProperty(property.Name);
            if (member?.PropertyType == typeof(string) && member.CanWrite) member.SetValue(timeline, property.Value.GetString());
            else timeline.Properties[property.Name] = property.Value.Clone();
        }

        return timeline;
    }

    private static void Print(IEnumerable<Activity> activities)
    {
        foreach (var activity in activities)
            Console.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm} {activity.EndTime:yyyy-MM-dd HH:mm} {activity.DisplayName} [{activity.Group?.DisplayName}]");
    }
}
