/*
 * Extends the timeline with two settings kept in its Properties dictionary: a list of calendars
 * and a flag for using categories. Each getter writes its default back when the stored value is
 * missing.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarTimeline : Timeline
{
    public List<OutlookCalendar> OutlookCalendars
    {
        get
        {
            // When the value is absent or null, a new empty list is stored and then returned.
            // Items a caller adds to it are therefore kept in Properties.
            if (!(GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) is
            {
            } calendars))
            {
                calendars = OutlookCalendars = new List<OutlookCalendar>();
            }

            return calendars;
        }
        set => Properties[nameof(OutlookCalendars)] = value;
    }

    public bool UseCategories
    {
        get
        {
            // Reading it as a nullable bool tells a missing value apart from a stored false. A
            // missing value is written back as false.
            if (GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) is { } categories)
            {
                return categories;
            }

            const bool defaultValue = false;

            UseCategories = defaultValue;

            return defaultValue;
        }
        set => Properties[nameof(UseCategories)] = value;
    }

    public OutlookCalendarTimeline(
        TimelineType timelineType,
        string typeName,
        string genericTypeName,
        Func<Timeline, string> getDefaultDisplayName)
        : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
}
