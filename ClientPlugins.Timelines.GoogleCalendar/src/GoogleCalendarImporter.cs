/*
 * Turns calendar events fetched from the Google service into timeline activities for a requested
 * range. Each calendar becomes one group made by the caller's factory, and every activity from
 * that calendar points at that same group. Events are kept only if they are timed and lie within
 * the range after day-start shifting. Their bounds are then clipped to the requested range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Plugins.Groups;

using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService googleCalendarService;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            this.googleCalendarService = googleCalendarService;
            this.globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            var calendars = googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds);
            // The per-calendar sequences are lazy, so createActivity runs only while ToArray
            // enumerates them. The result is one flat array across all calendars.
            return calendars.Result.SelectMany(CalendarToActivity).ToArray();
            
            IEnumerable<Activity> CalendarToActivity(CalendarGroup c)
            {
                var group = createGroup();
                // The day-start shift comes from a fresh settings snapshot for each calendar, and
                // the range check below uses it.
                var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();
                
                group.SourceId = c.Id;
                group.DisplayName = group.DisplayKey = c.Title;
                group.Color = c.Color;
                
                return c.CalendarEvents
                    .Where(e => !e.IsAllDay && InRangeWithDST(e))
                    .Select(e =>
                {
                    var activity = createActivity();     
                    activity.SourceId = e.Id;
                    // A location is appended in parentheses: summary Standup with location Room 4
                    // gives Standup (Room 4). A null or empty location leaves just the summary.
                    activity.DisplayName = e.Summary + (string.IsNullOrEmpty(e.Location) ? "" : " (" + e.Location + ")");

                    if (e.IsAllDay)
                    {
                        activity.StartTime = from;
                        activity.EndTime = to;
                    }
                    else
                    {
                        // Bounds are clamped to the requested range. With from at 09:00, to at
                        // 17:00 and an event from 08:30 to 10:00, the activity spans 09:00 to
                        // 10:00.
                        activity.StartTime = (from > e.StartTime ? from : e.StartTime);
                        activity.EndTime = (to < e.EndTime ? to : e.EndTime);
                    }

                    activity.AdditionalData = e.Description;
                    activity.Group = group;
                    activity.IsActive = false;

                    return activity;
                });

                // Both bounds are inclusive, so an event that starts exactly at the shifted from, or
                // ends exactly at the shifted to, is kept.
                bool InRangeWithDST(CalendarEvent calendarEvent) => calendarEvent.StartTime.FromUnshiftedDateTime() >= from.AsStartDate(dayStartShift) && calendarEvent.EndTime.FromUnshiftedDateTime() <= to.AsStartDate(dayStartShift);
            }
        }
    }
}
