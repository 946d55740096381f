using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public partial class ExchangeCalendarActivityFetcher
{
    /// <summary>The timeline's entries of the current day (from its shifted start to the next).</summary>
    private Activity[] GetActivitiesFromOffice365Api(Timeline timeline)
    {
        var calendarTimeline = (ExchangeCalendarTimeline)timeline;
        if (calendarTimeline.AccessToken != null)
        {
            _credentials.SetGlobalCredentialsFromTimelineOptions(calendarTimeline);
        }

        var dayStartShift = _globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
        var from = Clock.Now().AsStartDate(dayStartShift);
        return ExchangeCalendarImporter.GetEvents(calendarTimeline,
            () => _timelineEntityFactory.Create<Group>(timeline),
            () => _timelineEntityFactory.Create<Activity>(timeline),
            from, from.AddDays(1), _office365CalenderService, _IPE.Decrypt, dayStartShift);
    }
}
