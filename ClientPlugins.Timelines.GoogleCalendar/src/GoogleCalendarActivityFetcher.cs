using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Supplies a timeline's calendar events for a date range, one day at a time.
    /// </summary>
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Lazy iterator: the importer is called once per day only as the caller enumerates.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var dayStartShift = globalAppSettings.GetSnapshot(null, false).GetDayStartShift();

            // Walks from endDate back to startDate so days come newest first; both ends are
            // inclusive, and nothing is returned when startDate is after endDate.
            for (var date = endDate; date >= startDate; date -= 1)
            {
                // Each day spans from its own shifted start to the next day's shifted start, so an
                // event is fetched for the day its shifted window falls in. The cast requires a
                // GoogleCalendarTimeline.
                var activities = googleCalendarImporter.GetEvents(
                    ((GoogleCalendarTimeline)timeline).TimelineKey,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    ((GoogleCalendarTimeline)timeline).CalendarsToShow,
                    date.AsStartDateTime(dayStartShift),
                    (date + 1).AsStartDateTime(dayStartShift)).OrderByDescending(a => a.EndTime);

                foreach (var activity in activities)
                    yield return activity;
            }
        }
    }
}
