/*
 * Produces calendar activities for a timeline by querying the Outlook importer one day at a time,
 * newest day first. The fetcher holds a timeline entity factory and the global app settings.
 * Enumerate reads the day start shift once, then uses both to build each day's time window and
 * entity factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts, not even the cast. Each
        /// day's events are fetched only when the caller reaches that day, and if startDate exceeds
        /// endDate it yields nothing.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            OutlookCalendarTimeline currTimeline = (OutlookCalendarTimeline)timeline;
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

            for (var currentDate = endDate; currentDate >= startDate; currentDate--)
            {
                var allDayActivities = OutlookCalendarImporter.GetEvents(
                    currTimeline.OutlookCalendars,
                    currTimeline.UseCategories,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    WindowsDayStartShiftHelper.AsStartDateTime(currentDate, dayStartShift),
                    WindowsDayStartShiftHelper.AsStartDateTime(currentDate + 1, dayStartShift),
                    dayStartShift);

                // Days are walked backward and each day is sorted by descending end time, so the
                // whole sequence runs newest to oldest.
                foreach (var activity in allDayActivities.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
