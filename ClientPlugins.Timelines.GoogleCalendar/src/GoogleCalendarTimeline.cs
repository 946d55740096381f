/*
 * Extends Timeline with two typed settings, an integer colour and a string array, kept in the
 * inherited Properties collection rather than in fields. Each accessor decodes its Base64 key on
 * every call, so the getter and setter of a pair must keep identical encoded text or they will
 * stop reaching the same entry.
 */
using System;
using System.Collections.Concurrent;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Plugins.Timelines;

// ReSharper disable once CheckNamespace
namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarTimeline : Timeline
{
    /// <summary>
    /// Taken from the plugin's constant so both places always share one type name.
    /// </summary>
    public const string TYPE_NAME = GoogleCalendarPlugin.TimelineTypeName;

    public int GroupColor
    {
        get { return GetPropertyValueOrDefault<int>(Base64.Decode("Y29sb3I=")); }
        set { Properties[Base64.Decode("Y29sb3I=")] = value; }
    }

    public string[] CalendarsToShow
    {
        get { return GetPropertyValueOrDefault<string[]>(Base64.Decode("Y2FsZW5kYXJzVG9TaG93")); }
        set { Properties[Base64.Decode("Y2FsZW5kYXJzVG9TaG93")] = value; }
    }

    public GoogleCalendarTimeline
    (
        TimelineType timelineType,
        string typeName,
        string genericTypeName,
        Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName,
        getDefaultDisplayName)
    {}
}
