/*
 * Turns calendar entries from one of two services into timeline activities for the range from..to.
 * The public GetEvents picks the service from the timeline's settings. A stored user name and
 * password go to the legacy Exchange service; otherwise an access token goes to the Office 365
 * service; with neither it throws. The matching private overload builds one group per call, drops
 * entries outside the range, clips timed entries to it and stretches kept all-day entries over all
 * of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class ExchangeCalendarImporter
{
    public static Activity[] GetEvents(
        ExchangeCalendarTimeline timeline,
        Func<Group> getNewGroup,
        Func<Activity> getNewActivity,
        DateTime from,
        DateTime to,
        Office365CalendarService office365CalendarService,
        Func<string, string> decryptPassword,
        TimeSpan dayStartShift)
    {
        // User name and password win over the access token: when both are set, the Office 365
        // branch is never reached.
        if (timeline.Properties.TryGetValue(Constants.TimelinePropertyValueUserName, out var userNameSetting) &&
            timeline.Properties.TryGetValue(Constants.TimelinePropertyValuePassword, out var passwordSetting))
        {
            // The query asks for one extra day on each side, but the private overloads filter and
            // clip back to from..to, so the result never reaches past the requested range.
            var events = ExchangeCalendarService.GetCalendarItems((string)userNameSetting, decryptPassword((string)passwordSetting), from.AddDays(-1), to.AddDays(1));
            return GetEvents(getNewActivity, getNewGroup, events.ToArray(), from, to, dayStartShift);
        }

        if (timeline.AccessToken != null)
        {
            // Result blocks until the Office 365 request finishes, and a failed request is thrown
            // from here.
            var events = office365CalendarService.GetCalendarItems(from.AddDays(-1), to.AddDays(1), timeline).Result;
            return GetEvents(getNewActivity, getNewGroup, events, from, to, dayStartShift);
        }

        throw new Exception(Constants.TimelinePropertyValueNotConfiguredException);
    }

    private static Activity[] GetEvents(Func<Activity> getNewActivity,
        Func<Group> getNewGroup,
        Office365CalendarItem[] events,
        DateTime from,
        DateTime to,
        TimeSpan dayStartShift)
    {
        // One group is created per call and given to every activity returned, so all entries from
        // this fetch share its name and colour.
        var group = getNewGroup();
        group.SourceId = "Office365";
        group.DisplayName = "Office365";
        group.DisplayKey = group.DisplayName;
        group.Color = ColorHelper.RgbValuesToColor(73, 196, 93);

        var retVal = new List<Activity>();
        for (var i = 0; i < events.Length; i++)
        {
            var calendarItem = events[i];
            // we shift only whole day events
            if (calendarItem.isAllDay
                && from.GetShiftedTime(dayStartShift) != calendarItem.start.dateTime)
            {
                // An all-day entry is kept only when its start equals from shifted by
                // dayStartShift, so all-day entries for other days are dropped.
                continue;
            }

            var itemStartUtc = calendarItem.start.dateTime;
            // Timed entries are converted to local time before they are compared with from and to;
            // all-day start and end values are used as they come.
            var begin = calendarItem.isAllDay ? itemStartUtc : itemStartUtc.ToLocalTime();
            var itemEndUtc = calendarItem.end.dateTime;
            var end = calendarItem.isAllDay ? itemEndUtc : itemEndUtc.ToLocalTime();
            if (!calendarItem.isAllDay)
            {
                // Only timed entries are range-checked here, and one that touches an edge exactly
                // (begin == to or end == from) is still kept.
                if (begin > to)
                {
                    continue;
                }

                if (end < from)
                {
                    continue;
                }
            }

            var item = getNewActivity();
            item.SourceId = calendarItem.id;
            // Example: subject "Standup", location "Room 4" and categories Work and Team give
            // "Standup (Room 4) [ Work, Team ]"; an empty location or no categories leaves that
            // part out.
            item.DisplayName = $"{calendarItem.subject}{(string.IsNullOrEmpty(calendarItem.location.displayName) ? "" : $" ({calendarItem.location.displayName})")}" +
                               $"{(calendarItem.categories == null || calendarItem.categories.Count <= 0 ? "" : $" [ {string.Join(", ", calendarItem.categories)} ]")}";
            item.AdditionalData = calendarItem.subject;
            if (!calendarItem.isAllDay)
            {
                // Clipping example: with from 09:00 and to 17:00, an entry from 08:30 to 09:30
                // becomes 09:00 to 09:30.
                item.StartTime = from > begin ? from : begin;
                item.EndTime = to < end ? to : end;
            }
            else
            {
                // A kept all-day entry covers the whole range and is marked as not active.
                item.StartTime = from;
                item.EndTime = to;
                item.IsActive = false;
            }

            item.Group = group;
            retVal.Add(item);
        }

        return retVal.ToArray();
    }


    /// <summary>
    /// Same mapping for the legacy Exchange items; timed entries wholly outside from..to are
    /// skipped, as above.
    /// </summary>
    private static Activity[] GetEvents(Func<Activity> getNewActivity,
        Func<Group> getNewGroup,
        Exchange365WS.CalendarItemType[] events,
        DateTime from,
        DateTime to,
        TimeSpan dayStartShift)
    {
        var group = getNewGroup();
        group.SourceId = "Exchange";
        group.DisplayName = "Exchange";
        group.DisplayKey = group.DisplayName;
        group.Color = ColorHelper.RgbValuesToColor(73, 196, 93);

        var retVal = new List<Activity>();
        for (var i = 0; i < events.Length; i++)
        {
            var calendarItem = events[i];

            // we shift only whole day events
            if (calendarItem.IsAllDayEvent
                && from.GetShiftedTime(dayStartShift) != calendarItem.Start.ToLocalTime())
            {
                continue;
            }

            if (!calendarItem.IsAllDayEvent
                && (calendarItem.Start.ToLocalTime() > to || calendarItem.End.ToLocalTime() < from))
            {
                continue;
            }

            var item = getNewActivity();
            item.SourceId = calendarItem.ItemId.Id;
            item.DisplayName = $"{calendarItem.Subject}{(string.IsNullOrEmpty(calendarItem.Location) ? "" : $" ({calendarItem.Location})")}" +
                               $"{(calendarItem.Categories != null && calendarItem.Categories.Length > 0 ? $" [ {string.Join(", ", calendarItem.Categories)} ]" : "")}";
            item.AdditionalData = calendarItem.Subject;
            if (!calendarItem.IsAllDayEvent)
            {
                item.StartTime = from > calendarItem.Start.ToLocalTime() ? from : calendarItem.Start.ToLocalTime();
                item.EndTime = to < calendarItem.End.ToLocalTime() ? to : calendarItem.End.ToLocalTime();
            }
            else
            {
                item.StartTime = from;
                item.EndTime = to;
                item.IsActive = false;
            }

            item.Group = group;
            retVal.Add(item);
        }

        return retVal.ToArray();
    }
}
