using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Main.Plugins;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Plugins.Servers;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Google.Apis.Calendar.v3;
using Xunit;

namespace Plugins.Tests;

/// <summary>The Google Calendar stand-in server, and the sign-ins the plug-in finds in its content folder.</summary>
public sealed class GoogleCalendarFixture : IDisposable
{
    private readonly CalendarServer.CalendarServer _server = CalendarServer.CalendarServer
        .StartAsync(Path.Combine(AppContext.BaseDirectory, "data", "calendar", "calendar-server.json")).GetAwaiter().GetResult();

    public GoogleCalendarFixture()
    {
        Environment.SetEnvironmentVariable(CalendarService.UrlSetting, _server.GoogleUrl);
        Host = new PluginHost(typeof(GoogleCalendarPlugin).Assembly);
        var token = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "calendar", "google-token.json"));
        SignIn("test-alice", token);
        SignIn("test-stranger", token.Replace("alice-token", "unknown-token"));
    }

    public PluginHost Host { get; }

    private static void SignIn(string timelineKey, string token) => File.WriteAllText(
        Path.Combine(AppContext.BaseDirectory, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + timelineKey), token);

    public void Dispose()
    {
        Host.Dispose();
        _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}

public class GoogleCalendarTests : IClassFixture<GoogleCalendarFixture>
{
    private const string Type = GoogleCalendarPlugin.TimelineTypeName;
    private readonly PluginHost _host;
    private readonly SourceTypeRegistry _sources;

    public GoogleCalendarTests(GoogleCalendarFixture fixture)
    {
        _host = fixture.Host;
        _sources = _host.Resolve<SourceTypeRegistry>();
    }

    private GoogleCalendarTimeline Timeline(string key)
    {
        var timeline = (GoogleCalendarTimeline)_host.Resolve<ITimelineFactory>().Create(Type, Type);
        timeline.TimelineKey = key;
        timeline.CalendarsToShow = new[] { "work@example.com", "home@example.com" };
        return timeline;
    }

    private async Task<(DayViewLoadResult Result, Exception Error)> LoadDay(Timeline timeline, DateTime day)
    {
        var done = new TaskCompletionSource<(DayViewLoadResult, Exception)>();
        _sources.DayViewLoaders[Type].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, day, day.AddDays(1),
            (results, error) => done.SetResult((results[timeline], error)));
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    private static string Line(Activity a) => $"{a.StartTime:MM-dd HH:mm}-{a.EndTime:HH:mm} {a.DisplayName} [{a.Group.DisplayName}]";

    [Fact]
    public void PluginRegistersItsTimelineSourceLoaderFetcherAndWizard()
    {
        Assert.Contains(_host.Resolve<TimelineRegistry>().TimelineTypes, t => t.Name == Type && t.AllowMultipleInstances);
        Assert.Contains(_sources.SourceTypes, s => s.Name == GoogleCalendarPlugin.SourceTypeName && s.HelpTopic == WebTopics.HelpAddGoogleTimeline);
        Assert.IsType<GoogleCalendarDayViewLoader>(_sources.DayViewLoaders[GoogleCalendarPlugin.SourceTypeName]);
        Assert.IsType<GoogleCalendarActivityFetcher>(_sources.ActivityFetchers[GoogleCalendarPlugin.SourceTypeName]);
        Assert.True(_sources.AddTimelineViewModelFactories.ContainsKey(GoogleCalendarPlugin.SourceTypeName));
    }

    [Fact]
    public async Task DayViewShowsTimedEventsOfTheChosenCalendarsWhollyInTheDay()
    {
        var (result, error) = await LoadDay(Timeline("test-alice"), new DateTime(2026, 3, 2));

        Assert.Null(error);
        // Not the all-day "Offsite", nor "Early flight" and "Late call" across the day's bounds,
        // nor the unchosen Holidays calendar; "Midnight deploy" and "Night shift" touch them.
        Assert.Equal(new[]
        {
            "03-02 09:00-09:15 Standup (Room 2) [Work]",
            "03-02 14:00-15:00 Review [Work]",
            "03-02 17:30-18:00 Dentist (Main St) [Home]",
            "03-02 00:00-01:00 Midnight deploy [Home]",
            "03-02 23:00-00:00 Night shift [Home]"
        }, result.Activities.Select(Line));
        var standup = result.Activities[0];
        Assert.Equal("daily", standup.AdditionalData);
        Assert.Equal(0xac725e, standup.Group.Color);
        Assert.Equal("work@example.com", standup.Group.SourceId);
        Assert.False(standup.IsActive);
    }

    [Fact]
    public void SearchGivesTheDaysNewestFirst()
    {
        var activities = _sources.ActivityFetchers[Type].Enumerate(Timeline("test-alice"),
            DateOnly.Parse("2026-03-01").DayNumber, DateOnly.Parse("2026-03-04").DayNumber, null, false);

        Assert.Equal(new[]
        {
            "03-04 07:00-08:00 Gym [Home]",
            "03-03 10:00-11:00 Planning [Work]",
            "03-02 23:00-00:00 Night shift [Home]",
            "03-02 17:30-18:00 Dentist (Main St) [Home]",
            "03-02 14:00-15:00 Review [Work]",
            "03-02 09:00-09:15 Standup (Room 2) [Work]",
            "03-02 00:00-01:00 Midnight deploy [Home]"
        }, activities.Select(Line));
    }

    [Fact]
    public async Task ATokenTheServiceDoesNotKnowReachesTheCallback()
    {
        var (result, error) = await LoadDay(Timeline("test-stranger"), new DateTime(2026, 3, 2));

        Assert.Null(result);
        Assert.Contains("Unauthorized", error.InnerException.Message);
    }

    [Fact]
    public async Task EditingATimelineWhoseSignInTheServiceRefusesShowsTheError()
    {
        var page = (AddGoogleCalendarTimelineViewModel)_sources.AddTimelineViewModelFactories[GoogleCalendarPlugin.SourceTypeName]();
        page.State = new TimelineEditorWizardState { EditedTimeline = Timeline("test-stranger") };
        var shown = new TaskCompletionSource();
        page.PropertyChanged += (_, e) => { if (e.PropertyName == "ConnectionStatus") shown.TrySetResult(); };

        page.OnViewLoaded(false);
        await shown.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Contains("Unauthorized", page.Error.Message);
        Assert.False(page.ConnectionSuccessful);
    }
}
