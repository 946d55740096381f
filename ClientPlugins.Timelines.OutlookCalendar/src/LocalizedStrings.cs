using System;

namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>
/// The plug-in's hidden table of strings. Its texts stay hidden: each one asked for throws,
/// naming its id.
/// </summary>
public static class LocalizedStrings
{
    public static string GetString(int id) => throw new NotSupportedException($"LocalizedStrings.GetString({id}) is hidden");
}
