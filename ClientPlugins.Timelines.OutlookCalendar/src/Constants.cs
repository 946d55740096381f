using System;

namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>
/// The plug-in's hidden table of numbers. Its values stay hidden: each one asked for throws,
/// naming its id.
/// </summary>
public static class Constants
{
    public static int GetInt(int id) => throw new NotSupportedException($"Constants.GetInt({id}) is hidden");
}
