using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Main.Plugins;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Plugins.Servers;
using Finkit.ManicTime.Plugins.Activities;
using Activity = Finkit.ManicTime.Plugins.Activities.Activity;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Time;
using Xunit;

namespace Plugins.Tests;

/// <summary>The calendar stand-in on free ports, answering from tests/data/calendar/calendar-server.json.</summary>
public sealed class CalendarServerFixture : IAsyncLifetime
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("calendar-").FullName;
    public string CertFile => Path.Combine(Folder, "cert.pem");
    public CalendarServer.CalendarServer Server { get; private set; }

    public async Task InitializeAsync()
    {
        Server = await CalendarServer.CalendarServer.StartAsync(
            Path.Combine(AppContext.BaseDirectory, "data", "calendar", "calendar-server.json"), certFile: CertFile);
        Environment.SetEnvironmentVariable("MICROSOFT_GRAPH_URL", Server.GraphUrl);
    }

    public async Task DisposeAsync()
    {
        await Server.DisposeAsync();
        Directory.Delete(Folder, true);
    }
}

public class ExchangeCalendarTests : IClassFixture<CalendarServerFixture>
{
    private const string Type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
    private static readonly DateTime Day = new(2024, 5, 14);
    private readonly CalendarServerFixture _fixture;
    private readonly PluginHost _host = new(typeof(ExchangeCalendarPlugin).Assembly);

    public ExchangeCalendarTests(CalendarServerFixture fixture) => _fixture = fixture;

    private static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", "calendar", name);

    private static DateTime Local(string utc) => DateTime.Parse(utc).ToUniversalTime().ToLocalTime();

    private Timeline Timeline(string token = "graph-token-1")
    {
        var timeline = _host.Resolve<TimelineRegistry>().Create(Type, Type);
        if (token != null)
        {
            timeline.Properties["AccessToken"] = token;
            timeline.Properties["ValidUntilUtc"] = "2099-01-01T00:00:00+00:00";
            timeline.Properties["SerializedTokenCache"] = new int[0];
        }

        return timeline;
    }

    private (Activity[] Activities, Exception Error) LoadDay(Timeline timeline, DateTime day)
    {
        var done = new TaskCompletionSource<(Activity[], Exception)>();
        _host.Resolve<SourceTypeRegistry>().DayViewLoaders[Type].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null },
            day, day.AddDays(1), (results, error) => done.SetResult((results[timeline]?.Activities, error)));
        Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)));
        return done.Task.Result;
    }

    /// <summary>Runs the example host (a process, so that SSL_CERT_FILE trusts the stand-in's certificate).</summary>
    private (int ExitCode, string Output, string Error) RunExample(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // The example's own output folder: tests/bin/<configuration>/<framework> beside examples/PluginHost/bin/...
        var output = new DirectoryInfo(AppContext.BaseDirectory);
        start.ArgumentList.Add(Path.Combine(output.Parent!.Parent!.Parent!.Parent!.FullName, "examples", "PluginHost", "bin",
            output.Parent.Name, output.Name, "PluginHost.dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["SSL_CERT_FILE"] = _fixture.CertFile;
        start.Environment["EXCHANGE_EWS_URL"] = _fixture.Server.EwsUrl;
        using var process = Process.Start(start)!;
        var standardOutput = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        Assert.True(process.WaitForExit(60_000));
        return (process.ExitCode, standardOutput.Result, error);
    }

    [Fact]
    public void PluginRegistersItsTimelineTypeSourceTypeLoaderFetcherAndWizard()
    {
        Assert.Equal(Type, _host.Resolve<TimelineRegistry>().TimelineTypes.Single().Name);
        var sources = _host.Resolve<SourceTypeRegistry>();
        Assert.Equal("Resources/Picture_Exchange_calendar.png", sources.SourceTypes.Single(s => s.Name == Type).Icon32Path);
        Assert.IsType<ExchangeCalendarDayViewLoader>(sources.DayViewLoaders[Type]);
        Assert.IsType<ExchangeCalendarActivityFetcher>(sources.ActivityFetchers[Type]);
        Assert.Equal("AddExchangeCalendarSourceTimelineViewModel", sources.AddTimelineViewModelFactories[Type].Method.ReturnType.Name);
        Assert.IsType<SingleGroupActivity>(_host.Resolve<Finkit.ManicTime.Plugins.ITimelineEntityFactory>().Create<Activity>(Timeline()));
    }

    [Fact]
    public void Office365DayViewClipsTimedEntriesAndFillsTheDayWithAllDayOnes()
    {
        var (activities, error) = LoadDay(Timeline(), Day);

        Assert.Null(error);
        Assert.Equal(new[] { "Night deploy", "Release day", "Standup (Room 1) [ Work, Team ]" }, activities.Select(a => a.DisplayName));
        Assert.All(activities, a => Assert.Equal("Office365", a.Group.DisplayName));
        var night = activities[0];
        Assert.Equal((Day, Local("2024-05-14T01:00:00Z")), (night.StartTime, night.EndTime));
        var allDay = activities[1];
        Assert.Equal((Day, Day.AddDays(1), false), (allDay.StartTime, allDay.EndTime, allDay.IsActive));
        Assert.Equal((Local("2024-05-14T09:00:00Z"), Local("2024-05-14T09:30:00Z")), (activities[2].StartTime, activities[2].EndTime));

        var (none, noError) = LoadDay(Timeline(), new DateTime(2024, 5, 20));
        Assert.Null(noError);
        Assert.Empty(none);
    }

    [Fact]
    public void Office365SearchYieldsEachDayOfTheRangeByEndTime()
    {
        var fetcher = _host.Resolve<SourceTypeRegistry>().ActivityFetchers[Type];
        var found = fetcher.Enumerate(Timeline(), Day.ToDayNumber(), Day.AddDays(1).ToDayNumber(), "", false).ToArray();

        Assert.Equal(new[] { "Night deploy", "Standup (Room 1) [ Work, Team ]", "Release day", "Planning" }, found.Select(a => a.DisplayName));
        Assert.Equal((Local("2024-05-15T13:00:00Z"), Local("2024-05-15T14:00:00Z")), (found[3].StartTime, found[3].EndTime));
        Assert.Empty(fetcher.Enumerate(Timeline(), Day.AddDays(1).ToDayNumber(), Day.ToDayNumber(), "", false));
    }

    [Fact]
    public void UnknownTokenAndMissingSignInErrorsReachTheDayViewCallback()
    {
        var (activities, error) = LoadDay(Timeline("not-a-known-token"), Day);
        Assert.Null(activities);
        Assert.Contains("[Unauthorized]", error.GetBaseException().Message);

        var (_, notConfigured) = LoadDay(Timeline(token: null), Day);
        Assert.Equal(Constants.TimelinePropertyValueNotConfiguredException, notConfigured.GetBaseException().Message);
    }

    [Fact]
    public void LegacyTimelineDayViewAndSearchReadExchangeWebServices()
    {
        const string Assembly = "ClientPlugins.Timelines.ExchangeCalendar";
        var day = RunExample(Assembly, "day", Type, "2024-05-14", Data("legacy-timeline.json"));
        Assert.Equal(0, day.ExitCode);
        Assert.Equal(new[]
        {
            "2024-05-14 00:00 2024-05-15 00:00 Holiday | Exchange (inactive)",
            $"{Local("2024-05-14T10:00:00Z"):yyyy-MM-dd HH:mm} {Local("2024-05-14T11:00:00Z"):yyyy-MM-dd HH:mm} Review (Room 2) [ Work ] | Exchange"
        }, day.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries));

        // "Late call" of the day before shows once, on its own day, with its own times.
        var search = RunExample(Assembly, "search", Type, "2024-05-13", "2024-05-16", Data("legacy-timeline.json"));
        Assert.Equal(0, search.ExitCode);
        Assert.Equal(new[] { "Late call", "Review (Room 2) [ Work ]", "Holiday", "Retro" },
            search.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l[34..l.IndexOf(" |")]));
        Assert.StartsWith($"{Local("2024-05-13T22:00:00Z"):yyyy-MM-dd HH:mm} {Local("2024-05-13T23:00:00Z"):yyyy-MM-dd HH:mm} ", search.Output);
    }

    [Fact]
    public void LegacyWrongPasswordErrorReachesTheDayViewCallback()
    {
        var properties = Path.Combine(_fixture.Folder, "wrong-password.json");
        File.WriteAllText(properties, File.ReadAllText(Data("legacy-timeline.json")).Replace("s3cret", "wrong"));

        var day = RunExample("ClientPlugins.Timelines.ExchangeCalendar", "day", Type, "2024-05-14", properties);

        Assert.Equal(1, day.ExitCode);
        Assert.Contains("unauthorized with client authentication scheme 'Basic'", day.Error);
    }
}
