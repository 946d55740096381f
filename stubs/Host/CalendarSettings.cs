// Stand-in for the host's settings that the calendar plug-ins read: the day start shift.
using System;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public partial class GlobalAppSettings
    {
        /// <summary>The settings as they apply to a user (null: the current one).</summary>
        public IGlobalAppSettingsSnapshot GetSnapshot(string userName, bool includeServerSettings) => GetSnapshot();
    }

    public static class DayStartShiftSettings
    {
        public const string DayStartShiftSetting = "DayStartShift";

        /// <summary>How much later than midnight the user's day starts (none by default).</summary>
        public static TimeSpan GetDayStartShift(this IGlobalAppSettingsSnapshot settings) =>
            settings.Get<TimeSpan?>(DayStartShiftSetting) ?? TimeSpan.Zero;
    }
}
