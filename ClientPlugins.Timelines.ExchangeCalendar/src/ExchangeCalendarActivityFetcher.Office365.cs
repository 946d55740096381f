using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public partial class ExchangeCalendarActivityFetcher
{
    /// <summary>
    /// The timeline's entries of each day from startDate to endDate, both included, each day from its
    /// shifted start to the next day's shifted start; nothing when startDate is after endDate.
    /// </summary>
    private Activity[] GetActivitiesFromOffice365Api(Timeline timeline, int startDate, int endDate)
    {
        var calendarTimeline = (ExchangeCalendarTimeline)timeline;
        if (calendarTimeline.AccessToken != null)
        {
            _credentials.SetGlobalCredentialsFromTimelineOptions(calendarTimeline);
        }

        var dayStartShift = _globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
        var activities = new List<Activity>();
        for (var date = startDate; date <= endDate; date++)
        {
            activities.AddRange(ExchangeCalendarImporter.GetEvents(calendarTimeline,
                () => _timelineEntityFactory.Create<Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline),
                date.AsStartDateTime(dayStartShift), (date + 1).AsStartDateTime(dayStartShift),
                _office365CalendarService, _passwordProtection.Decrypt, dayStartShift));
        }

        return activities.ToArray();
    }
}
