// The example host's calendar commands: what a plug-in registered, a timeline's day view and a
// search, run as the host runs them (through the registered loaders and fetchers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Finkit.ManicTime.Client.Main.Plugins;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Plugins.Servers;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;

internal static class CalendarCommands
{
    public static void List(PluginHost host)
    {
        foreach (var type in host.Resolve<TimelineRegistry>().TimelineTypes)
            Console.WriteLine($"timeline type {type.Name} ({type.GetDefaultDisplayName()})");
        var sources = host.Resolve<SourceTypeRegistry>();
        foreach (var source in sources.SourceTypes)
            Console.WriteLine($"source type {source.Name} ({source.DisplayName}) icon {source.Icon32Path}");
        foreach (var (name, loader) in sources.DayViewLoaders)
            Console.WriteLine($"day view loader {name}: {loader.GetType().Name}");
        foreach (var (name, fetcher) in sources.ActivityFetchers)
            Console.WriteLine($"activity fetcher {name}: {fetcher.GetType().Name}");
        foreach (var (name, create) in sources.AddTimelineViewModelFactories)
            Console.WriteLine($"add-timeline wizard {name}: {create.Method.ReturnType.Name}");
    }

    /// <summary>day &lt;timeline type&gt; &lt;yyyy-MM-dd&gt; &lt;properties.json&gt;: the day view's activities.</summary>
    public static int Day(PluginHost host, string[] a)
    {
        var timeline = CreateTimeline(host, a[0], a[2]);
        var from = ParseDate(a[1]).ToDayNumber().AsStartDateTime(DayStartShift(host));
        var done = new ManualResetEventSlim();
        Exception error = null;
        Activity[] activities = null;
        host.Resolve<SourceTypeRegistry>().DayViewLoaders[a[0]].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null },
            from, from.AddDays(1), (results, exception) =>
            {
                error = exception;
                activities = results.TryGetValue(timeline, out var result) ? result?.Activities : null;
                done.Set();
            });
        if (!done.Wait(TimeSpan.FromMinutes(2))) throw new TimeoutException("the day view did not load");
        if (error != null)
        {
            Console.Error.WriteLine($"error: {error.GetBaseException().Message}");
            return 1;
        }

        foreach (var activity in activities ?? Array.Empty<Activity>()) Print(activity);
        return 0;
    }

    /// <summary>search &lt;timeline type&gt; &lt;from yyyy-MM-dd&gt; &lt;to yyyy-MM-dd&gt; &lt;properties.json&gt;: what the fetcher yields.</summary>
    public static int Search(PluginHost host, string[] a)
    {
        var timeline = CreateTimeline(host, a[0], a[3]);
        var fetcher = host.Resolve<SourceTypeRegistry>().ActivityFetchers[a[0]];
        try
        {
            foreach (var activity in fetcher.Enumerate(timeline, ParseDate(a[1]).ToDayNumber(), ParseDate(a[2]).ToDayNumber(), "", false))
                Print(activity);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"error: {e.GetBaseException().Message}");
            return 1;
        }

        return 0;
    }

    private static Timeline CreateTimeline(PluginHost host, string timelineType, string propertiesFile)
    {
        var timeline = host.Resolve<TimelineRegistry>().Create(timelineType, timelineType);
        using var properties = JsonDocument.Parse(File.ReadAllText(propertiesFile));
        foreach (var property in properties.RootElement.EnumerateObject())
        {
            var value = property.Value;
            // A text member of the timeline (TimelineKey, DisplayName, ...) is set; any other name is a stored property.
            if (timeline.GetType().GetProperty(property.Name) is { CanWrite: true } member && member.PropertyType == typeof(string))
            {
                member.SetValue(timeline, value.GetString());
                continue;
            }

            timeline.Properties[property.Name] = value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.TryGetInt64(out var number) ? number : value.GetDouble(),
                JsonValueKind.True or JsonValueKind.False => value.GetBoolean(),
                JsonValueKind.Null => null,
                _ => value.Clone()
            };
        }

        return timeline;
    }

    private static TimeSpan DayStartShift(PluginHost host) => host.Resolve<GlobalAppSettings>().GetSnapshot(null, false).GetDayStartShift();

    private static DateTime ParseDate(string text) => DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);

    private static void Print(Activity activity) =>
        Console.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm} {activity.EndTime:yyyy-MM-dd HH:mm} {activity.DisplayName}" +
                          $" | {activity.Group?.DisplayName}{(activity.IsActive ? "" : " (inactive)")}");
}
