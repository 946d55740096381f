using System;

namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>
/// The sign-in values (application id, redirect address, scopes, cache format) are kept out of
/// the source; they are not had here, so each accessor names its id and throws.
/// </summary>
internal static class InfoKeepOut
{
    internal static string awL => throw Hidden(nameof(awL));
    internal static string aFb => throw Hidden(nameof(aFb));
    internal static string axm => throw Hidden(nameof(axm));
    internal static string aDG => throw Hidden(nameof(aDG));
    internal static string aFu => throw Hidden(nameof(aFu));
    internal static string aGR => throw Hidden(nameof(aGR));

    private static NotSupportedException Hidden(string id) => new($"InfoKeepOut.{id} is hidden");
}
