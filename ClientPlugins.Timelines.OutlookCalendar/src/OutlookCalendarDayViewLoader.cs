/*
 * Work runs on a queued work item, so BeginLoad returns at once and results arrive only through
 * onLoadComplete. Each timeline is cast to OutlookCalendarTimeline, its calendars are read through
 * OutlookCalendarImporter.GetEvents for the requested range, and the events are wrapped in a
 * DayViewLoadResult with no folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Loads each timeline's events for the day view on a background work item and reports each
    /// timeline through onLoadComplete as it finishes.
    /// </summary>
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        /// <summary>
        /// Supplies the Group and Activity factory delegates that GetEvents calls, each bound to
        /// the timeline being loaded.
        /// </summary>
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// fromLocalTime and toLocalTime go to the importer unchanged as one range, unlike the
        /// fetcher, which builds shifted bounds per day; the day start shift is still passed along.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // onLoadComplete is invoked from this work item, not from the thread that called
            // BeginLoad.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    // A failure on one timeline is caught here, so the timelines after it still
                    // load.
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // A timeline of another type makes this cast throw, which the inner
                            // catch reports as a failure for that timeline only.
                            var currTimeline = (OutlookCalendarTimeline)timeline;

                            // onLoadComplete is called once per timeline, each time with a
                            // one-entry dictionary and a null error.
                            onLoadComplete(new[] { timeline }.ToDictionary(
                                _ => _,
                                _ =>
                                {
                                    // GetEvents runs inside the ToDictionary value selector, so
                                    // its exceptions are thrown before onLoadComplete is reached
                                    // and land in the inner catch.
                                    var allDayActivities = OutlookCalendarImporter.GetEvents(
                                        currTimeline.OutlookCalendars,
                                        currTimeline.UseCategories,
                                        () => timelineEntityFactory.Create<Group>(currTimeline),
                                        () => timelineEntityFactory.Create<Activity>(currTimeline),
                                        fromLocalTime,
                                        toLocalTime,
                                        globalAppSettings.GetSnapshot().GetDayStartShift());

                                    return new DayViewLoadResult(allDayActivities, Array.Empty<Folder>(), null);
                                }), null);
                        }
                        catch (Exception ex)
                        {
                            // This catch also runs if onLoadComplete itself throws after a
                            // successful load, so that timeline is then reported a second time, as
                            // failed.
                            ApplicationLog.WriteError(ex);
                            // The failed timeline is reported with a null result together with the
                            // exception.
                            onLoadComplete(new[] { timeline }
                                .ToDictionary(_ => _, _ => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when code outside the per-timeline try throws, such as the
                    // callback in the inner catch; every timeline, including ones already
                    // reported, then gets a null result.
                    ApplicationLog.WriteError(ex);
                    onLoadComplete(timelinesWithTimestamps.Keys
                        .ToDictionary(_ => _, _ => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
