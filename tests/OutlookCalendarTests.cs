using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Plugins.Servers;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins.Tim;
using Finkit.ManicTime.Shared.Plugins.Views.Timelines.Sources;
using Xunit;

namespace Plugins.Tests;

public class OutlookCalendarTests : IDisposable
{
    private const string Name = OutlookCalendarPlugin.TimelineTypeName;
    private readonly PluginHost _host = new(typeof(OutlookCalendarPlugin).Assembly);

    public void Dispose() => _host.Dispose();

    private OutlookCalendarTimeline NewTimeline()
    {
        var timeline = (OutlookCalendarTimeline)_host.Resolve<ITimelineFactory>().Create(Name, Name);
        timeline.OutlookCalendars = new List<OutlookCalendar> { new() { Name = "Calendar", Color = 0x106cbc } };
        return timeline;
    }

    [Fact]
    public void RegistrationReachesTheHost()
    {
        var type = _host.Resolve<ITimelineTypeRepository>().Get<OutlookCalendarTimeline>(Name);
        var extension = Assert.IsType<TimelineExtension>(Assert.Single(_host.PluginResults, r => r is TimelineExtension));
        Assert.Same(type, extension.Source.Timeline.TimelineType);
        Assert.Same(type, NewTimeline().TimelineType);

        var sources = _host.Resolve<SourceTypeRegistry>();
        Assert.IsType<OutlookCalendarDayViewLoader>(sources.DayViewLoaders[OutlookCalendarPlugin.SourceTypeName]);
        Assert.IsType<OutlookCalendarActivityFetcher>(sources.ActivityFetchers[OutlookCalendarPlugin.SourceTypeName]);
        Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(sources.AddTimelineViewModelFactories[OutlookCalendarPlugin.SourceTypeName]());
    }

    [Fact]
    public void DayViewReportsTheMissingOutlookForEachTimeline()
    {
        var timelines = new[] { NewTimeline(), NewTimeline() };
        var reports = new List<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)>();
        using var done = new CountdownEvent(timelines.Length);
        _host.Resolve<SourceTypeRegistry>().DayViewLoaders[OutlookCalendarPlugin.SourceTypeName].BeginLoad(
            timelines.ToDictionary(t => (Timeline)t, _ => (object)null), new DateTime(2026, 3, 2), new DateTime(2026, 3, 3),
            (results, error) =>
            {
                lock (reports) reports.Add((results, error));
                done.Signal();
            });

        Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(timelines, reports.Select(r => (OutlookCalendarTimeline)r.Results.Keys.Single()));
        Assert.All(reports, r => Assert.Null(r.Results.Values.Single()));
        // No Outlook class is registered on this machine (as on Windows without Outlook).
        Assert.All(reports, r => Assert.IsType<ArgumentNullException>(r.Error));
    }

    [Fact]
    public void SearchEndsInTheMissingOutlookAndAnEmptyRangeAsksNothing()
    {
        var fetcher = _host.Resolve<SourceTypeRegistry>().ActivityFetchers[OutlookCalendarPlugin.SourceTypeName];
        var day = DateOnly.FromDateTime(new DateTime(2026, 3, 2)).DayNumber;

        Assert.Throws<ArgumentNullException>(() => fetcher.Enumerate(NewTimeline(), day, day + 2, null, false).ToList());
        Assert.Empty(fetcher.Enumerate(NewTimeline(), day + 1, day, null, false));
    }

    private static Group NewGroup(string name) => new() { DisplayName = name };

    [Fact]
    public void GroupOfCategoriesIsTheFirstCategoryByExactNameElseTheDefault()
    {
        var groups = new OutlookGroups();
        Assert.Throws<Exception>(() => groups.GetGroup(""));

        var blue = NewGroup("Blue");
        var calendar = NewGroup("Calendar");
        groups.Add(blue);
        groups.SetDefaultGroup(calendar);

        Assert.Same(calendar, groups.GetGroup(null));
        Assert.Same(calendar, groups.GetGroup(""));
        Assert.Same(blue, groups.GetGroup(" Blue , Red"));
        Assert.Same(calendar, groups.GetGroup("Red, Blue"));
        Assert.Same(calendar, groups.GetGroup("blue"));
    }

    [Fact]
    public void NewDefaultGroupReplacesOnlyThePreviousDefault()
    {
        var groups = new OutlookGroups();
        var blue = NewGroup("Blue");
        var second = NewGroup("Second");
        groups.Add(blue);
        groups.SetDefaultGroup(NewGroup("First"));
        groups.SetDefaultGroup(second);

        Assert.Equal(new[] { blue, second }, groups);
        Assert.Same(second, groups.GetGroup("Other"));
    }

    [Fact]
    public void UnknownOutlookColourIsRefused()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(-1));
    }
}
