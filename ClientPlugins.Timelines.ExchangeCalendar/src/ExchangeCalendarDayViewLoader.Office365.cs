using System;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public partial class ExchangeCalendarDayViewLoader
{
    private Activity[] GetActivitiesFromOffice365Api(Timeline timeline, DateTime from, DateTime to)
    {
        var calendarTimeline = (ExchangeCalendarTimeline)timeline;
        if (calendarTimeline.AccessToken != null)
        {
            _credentials.SetGlobalCredentialsFromTimelineOptions(calendarTimeline);
        }

        return ExchangeCalendarImporter.GetEvents(calendarTimeline,
            () => _timelineEntityFactory.Create<Group>(timeline),
            () => _timelineEntityFactory.Create<Activity>(timeline),
            from, to, _office365CalendarService, _passwordProtection.Decrypt,
            _globalAppSettings.GetSnapshot(null, false).GetDayStartShift());
    }
}
